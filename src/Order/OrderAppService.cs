using System.Linq.Expressions;
using System.Text;
using FluentResults;
using Melteria.Ris.Args.Order;
using Melteria.Ris.OrderService;
using Volo.Abp.Content;

namespace Melteria.Ris.Order;

public interface IOrderAppService
{
    Task<string> GetOrderCodeByReservationIdAsync(Guid reservationId);
    Task<ResultDto<OrderDto>> GetAsync(Guid id);
    Task<ResultDto<PagedResultDto<OrderDto>>> GetListAsync(OrderGetListDto input);
    Task<ResultDto<PagedResultDto<OrderServiceDirDto>>> GetListWithDetailsAsync(OrderGetListDto input);
    Task<ResultDto<PagedResultDto<OrderInvoiceDto>>> GetOrderInvoiceListAsync(OrderGetListDto input);
    Task<ResultDto<OrderDto>> CreateAsync(CreateUpdateOrderDto input);
    Task<ResultDto<AddOrderServiceDto>> GetAddOrderServiceDtoAsync(Guid id);
    Task<ResultDto> DeleteAsync(Guid id);
    Task<ResultDto<OrderDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason);
    Task<ResultDto<OrderDto>> UpdateOrderVisitInfoAsync(Guid id, UpdateOrderVisitInfoDto input);
    Task<ResultDto<OrderDto>> UpdateOrderAttachmentsAsync(Guid id, ICollection<OrderValueObjectDto> attachedFiles);
    Task<ResultDto<OrderDto>> UpdateOrderMedicalAttachmentsAsync(Guid id, ICollection<OrderValueObjectDto> attachedFiles);
    Task<ResultDto<OrderDto>> UpdateOrderExtraInputsAsync(Guid id, ICollection<OrderProviderExtraInputDto> extraInputs);
    Task<IRemoteStreamContent> ExportServiceDirAsync(OrderGetListDto input);
    Task<ResultDto<OrderDto>> CollectMoneyAsync(CollectOrderMoneyDto input);
    Task<ResultDto<OrderMoneyDto>> GetOrderMoneyAsync(Guid orderId);
    Task<ResultDto<OrderDto>> AddOrderServicesAsync(Guid id, AddOrderServiceDto input);
    Task<ResultDto<PagedResultDto<OrderServiceDirDto>>> TechnicianOrdersFilteredDetailsQuery(OrderGetListDto input);
    Task<List<Guid>> GetServicesIdsAsync(Guid OrderId);
}

public interface IOrderCalculationsAppService
{
    Task<LineItemCalculationResult> CalculateLineItem(LineItemCalculationRequest request);
    Task<Result<(decimal price, decimal paidByProvider, decimal discount, bool IsPercentageDiscount)>> GetServicePrice(Guid serviceId, Guid coveragePlanId);
    Task<OrderCalculationResult> CalculateOrder(LineItemCalculationRequest[] services, decimal extraDiscount, bool IsPercentageDiscount);
}

public class OrderMoneyDto
{
    public Guid OrderId { get; set; }
    public decimal NetAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal RemainingAmount { get; set; }
}

public class OrderInvoiceDto : OrderMoneyDto
{
    public string Code { get; set; }
    public Guid PatientId { get; set; }
    public DateTime CreationTime { get; set; }
    public decimal Total { get; set; }
    public decimal PaidByProvider { get; set; }
    public decimal Discount { get; set; }
}

public class OrderDto<TLine> : OrderInvoiceDto
{
    public Guid BranchId { get; set; }
    public Guid? ReservationId { get; set; }
    public decimal ExtraDiscount { get; set; }
    public bool IsPercentageDiscount { get; set; }
    public decimal ExtraDiscountAmount { get; set; }
    public bool IsCancelled { get; set; }
    public string CancellationReason { get; set; }
    public string ReferringPhysician { get; set; }
    public string VisitNotes { get; set; }
    public List<OrderValueObjectDto> Attachments { get; set; }
    public List<OrderValueObjectDto> MedicalAttachments { get; set; }
    public List<OrderProviderExtraInputDto> ExtraInputs { get; set; }
    public List<TLine> Services { get; set; } = [];
}

public class OrderDto : OrderDto<OrderServiceDto> { }

public record AddOrderServiceDto(decimal ExtraDiscount, bool IsPercentageDiscount, List<LineItemCalculationRequest> Services);

public record CreateUpdateOrderDto(Guid PatientId, Guid BranchId, Guid? ReservationId, decimal ExtraDiscount, bool IsPercentageDiscount, List<LineItemCalculationRequest> Services);

public record OrderGetListDto(Guid? PatientId, Guid? BranchId, DateTime? From, DateTime? To) : PagedResultRequestDto;

public record OrderServiceDirDto(Guid OrderId, string Code, Guid PatientId, Guid BranchId, DateTime CreationTime, Guid OrderServiceId,
    Guid ServiceId, OrderServiceStatusEnum Status, bool IsStat, bool IsAuthorized, Guid? PerformingPhysicianId, decimal NetAmount);

public record UpdateOrderVisitInfoDto(string ReferringPhysician, string VisitNotes);

public record OrderValueObjectDto(Guid FileId, string FileName);

public record OrderProviderExtraInputDto(string Key, string Value);

public record CollectOrderMoneyDto(Guid OrderId, decimal Amount);

public class Order : OrderDto<OrderService.OrderService>
{
    // The one place where an order's amounts are worked out, from its lines not cancelled.
    public void Recalculate()
    {
        var lines = Services.Where(l => l.Status != OrderServiceStatusEnum.Cancelled).ToList();
        Total = lines.Sum(l => l.Total);
        PaidByProvider = lines.Sum(l => l.PaidByProvider);
        Discount = lines.Sum(l => l.Discount);
        var net = lines.Sum(l => l.NetAmount);
        ExtraDiscountAmount = IsPercentageDiscount ? net * ExtraDiscount / 100 : ExtraDiscount;
        NetAmount = net - ExtraDiscountAmount;
        RemainingAmount = NetAmount - PaidAmount;
    }
}
