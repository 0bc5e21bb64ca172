/*
 * Manages orders: it creates them with priced lines and a sequential code, reads and lists them,
 * exports their lines as CSV, and changes them, including cancelling, taking payments and adding
 * services. Line prices come from IOrderCalculationsAppService, and Order.Recalculate turns the
 * lines into order totals. Every change to an existing order goes through the private Change
 * helper, which loads the order, applies the change, recalculates and saves, so totals and
 * remaining amounts stay in step with the lines. The lists and the CSV export share one filter,
 * and the line-level views flatten each order into one row per ordered service.
 */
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

/// <summary>
/// RemainingAmount is NetAmount minus PaidAmount, as set by Order.Recalculate.
/// </summary>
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

/// <summary>
/// Shared shape of an order; TLine is the line type, so the DTO carries OrderServiceDto lines and
/// the Order entity carries OrderService lines.
/// </summary>
public class OrderDto<TLine> : OrderInvoiceDto
{
    public Guid BranchId { get; set; }
    public Guid? ReservationId { get; set; }
    /// <summary>
    /// Entered value, read as a percentage of the lines' summed net when IsPercentageDiscount is
    /// true and as a fixed amount otherwise; ExtraDiscountAmount holds the resulting money amount.
    /// </summary>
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

/// <summary>
/// Order entity whose amount fields are derived from Services by Recalculate, so callers run it
/// after changing lines, discounts or PaidAmount.
/// </summary>
public class Order : OrderDto<OrderService.OrderService>
{
    // The one place where an order's amounts are worked out.
    public void Recalculate()
    {
        // Cancelled lines are left out of every sum, so cancelling a line lowers the order's
        // totals at the next recalculation.
        var lines = Services.Where(l => l.Status != OrderServiceStatusEnum.Cancelled).ToList();
        Total = lines.Sum(l => l.Total);
        PaidByProvider = lines.Sum(l => l.PaidByProvider);
        Discount = lines.Sum(l => l.Discount);
        var net = lines.Sum(l => l.NetAmount);
        // A percentage applies to the summed line net, e.g. lines netting 100 and 50 with
        // ExtraDiscount 10 give 15; with IsPercentageDiscount false the 10 is taken as is.
        ExtraDiscountAmount = IsPercentageDiscount ? net * ExtraDiscount / 100 : ExtraDiscount;
        NetAmount = net - ExtraDiscountAmount;
        // Continuing the example, NetAmount is 150 - 15 = 135, and with 35 already paid
        // RemainingAmount is 100.
        RemainingAmount = NetAmount - PaidAmount;
    }
}

public class OrderAppService(RisDbContext db, IOrderCalculationsAppService calculations, CurrentUser currentUser) : IOrderAppService, ITransientDependency
{
    /// <summary>
    /// Code of the first order linked to the reservation, or null when no order is.
    /// </summary>
    public Task<string> GetOrderCodeByReservationIdAsync(Guid reservationId) =>
        db.Orders.Where(o => o.ReservationId == reservationId).Select(o => o.Code).FirstOrDefaultAsync();

    /// <summary>
    /// A null change makes Change a pure read, with no recalculation and no save.
    /// </summary>
    public Task<ResultDto<OrderDto>> GetAsync(Guid id) => Change(id, null);

    public Task<ResultDto<PagedResultDto<OrderDto>>> GetListAsync(OrderGetListDto input) => Filter(input).ToPagedResultAsync(input, o => o.Adapt<OrderDto>());

    public Task<ResultDto<PagedResultDto<OrderServiceDirDto>>> GetListWithDetailsAsync(OrderGetListDto input) =>
        Details(input, l => true).ToPagedResultAsync(input, d => d);

    public Task<ResultDto<PagedResultDto<OrderInvoiceDto>>> GetOrderInvoiceListAsync(OrderGetListDto input) =>
        Filter(input).ToPagedResultAsync(input, o => o.Adapt<OrderInvoiceDto>());

    public async Task<ResultDto<OrderDto>> CreateAsync(CreateUpdateOrderDto input)
    {
        var order = input.Adapt<Order>();
        order.Services = await PriceAsync(input.Services);
        // The next code is the largest stored code plus one, padded to six digits, e.g. "000041"
        // gives "000042"; with no orders the maximum is null and the first code is "000001". While
        // codes keep six digits, the string maximum matches the numeric one.
        order.Code = (int.Parse(await db.Orders.MaxAsync(o => o.Code) ?? "0") + 1).ToString("D6");
        order.CreationTime = DateTime.Now;
        // Totals are set before the order is added so they are stored with it.
        order.Recalculate();
        // When the linked reservation is found it is marked Arrived and saved in the same
        // SaveChangesAsync call as the new order.
        if (await db.Reservations.FindAsync(input.ReservationId ?? Guid.Empty) is { } reservation) reservation.Status = ReservationStatusEnum.Arrived;
        db.Orders.Add(order);
        await db.SaveChangesAsync();
        return ResultDto.Ok(order.Adapt<OrderDto>());
    }

    /// <summary>
    /// Read only: maps the order's discount settings and lines into the form that
    /// AddOrderServicesAsync takes.
    /// </summary>
    public Task<ResultDto<AddOrderServiceDto>> GetAddOrderServiceDtoAsync(Guid id) => Change(id, null, o => o.Adapt<AddOrderServiceDto>());

    /// <summary>
    /// Change removes the order from the context, still recalculates it, and its save performs the
    /// delete.
    /// </summary>
    public async Task<ResultDto> DeleteAsync(Guid id) => await Change(id, o => db.Orders.Remove(o));

    public Task<ResultDto<OrderDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason) =>
        Change(id, o => { o.IsCancelled = true; o.CancellationReason = reason?.Reason; o.Services.ForEach(l => l.Status = OrderServiceStatusEnum.Cancelled); });

    public Task<ResultDto<OrderDto>> UpdateOrderVisitInfoAsync(Guid id, UpdateOrderVisitInfoDto input) => Change(id, o => input.Adapt(o));

    /// <summary>
    /// Replaces the whole attachment list with the given files instead of merging.
    /// </summary>
    public Task<ResultDto<OrderDto>> UpdateOrderAttachmentsAsync(Guid id, ICollection<OrderValueObjectDto> attachedFiles) =>
        Change(id, o => o.Attachments = attachedFiles.ToList());

    public Task<ResultDto<OrderDto>> UpdateOrderMedicalAttachmentsAsync(Guid id, ICollection<OrderValueObjectDto> attachedFiles) =>
        Change(id, o => o.MedicalAttachments = attachedFiles.ToList());

    public Task<ResultDto<OrderDto>> UpdateOrderExtraInputsAsync(Guid id, ICollection<OrderProviderExtraInputDto> extraInputs) =>
        Change(id, o => o.ExtraInputs = extraInputs.ToList());

    public async Task<IRemoteStreamContent> ExportServiceDirAsync(OrderGetListDto input)
    {
        // Header and rows read the same property array, so each value sits under its own column
        // name.
        var columns = typeof(OrderServiceDirDto).GetProperties();
        // Not paged: every line matching the filter is exported, each value in its default string
        // form joined by commas.
        var rows = (await Details(input, l => true).ToListAsync()).Select(r => string.Join(",", columns.Select(c => c.GetValue(r))));
        var csv = string.Join("\n", rows.Prepend(string.Join(",", columns.Select(c => c.Name))));
        // The text is encoded as UTF-8 in memory and offered as ServiceDir.csv.
        return new RemoteStreamContent(new MemoryStream(Encoding.UTF8.GetBytes(csv)), "ServiceDir.csv", "text/csv");
    }

    public async Task<ResultDto<OrderDto>> CollectMoneyAsync(CollectOrderMoneyDto input)
    {
        // Zero and negative amounts are refused before anything is loaded.
        if (input.Amount <= 0) return ResultDto.Fail<OrderDto>("The amount must be above zero.");
        // A missing order passes this check and is then reported as not found by Change.
        if (await db.Orders.FindAsync(input.OrderId) is { IsCancelled: true }) return ResultDto.Fail<OrderDto>("The order is cancelled.");
        // The current user's open shift receives the same amount, and Change saves both updates
        // together; e.g. NetAmount 135 with 35 paid, collecting 50, gives PaidAmount 85 and
        // RemainingAmount 50.
        var shift = await db.GetOpenShiftAsync(currentUser);
        return await Change(input.OrderId, o => { o.PaidAmount += input.Amount; shift.Balance += input.Amount; });
    }

    public Task<ResultDto<OrderMoneyDto>> GetOrderMoneyAsync(Guid orderId) => Change(orderId, null, o => o.Adapt<OrderMoneyDto>());

    public async Task<ResultDto<OrderDto>> AddOrderServicesAsync(Guid id, AddOrderServiceDto input)
    {
        // Pricing runs before the order is loaded; a service with no price throws, and nothing is
        // changed.
        var lines = await PriceAsync(input.Services);
        return await Change(id, o =>
        {
            // Requested services whose ServiceId is already on the order are skipped, including
            // ones on cancelled lines.
            o.Services.AddRange(lines.Where(l => o.Services.All(s => s.ServiceId != l.ServiceId)));
            // The discount settings are replaced, and Change's recalculation applies them to the
            // new totals.
            o.ExtraDiscount = input.ExtraDiscount;
            o.IsPercentageDiscount = input.IsPercentageDiscount;
        });
    }

    public Task<ResultDto<PagedResultDto<OrderServiceDirDto>>> TechnicianOrdersFilteredDetailsQuery(OrderGetListDto input) =>
        Details(input, l => l.IsAuthorized && l.Status != OrderServiceStatusEnum.Performed && l.Status != OrderServiceStatusEnum.Cancelled)
            .ToPagedResultAsync(input, d => d);

    /// <summary>
    /// Includes cancelled lines; an unknown order id gives an empty list.
    /// </summary>
    public Task<List<Guid>> GetServicesIdsAsync(Guid OrderId) =>
        db.OrderServices.Where(l => l.OrderId == OrderId).Select(l => l.ServiceId).ToListAsync();

    /// <summary>
    /// Default form of Change, returning the order mapped to an OrderDto.
    /// </summary>
    private Task<ResultDto<OrderDto>> Change(Guid id, Action<Order> change) => Change(id, change, o => o.Adapt<OrderDto>());

    private async Task<ResultDto<T>> Change<T>(Guid id, Action<Order> change, Func<Order, T> result)
    {
        // Fails with "Order not found." before any change runs.
        if (await db.FindOrderAsync(id) is not { } order) return ResultDto.Fail<T>("Order not found.");
        // Change and save happen only when a change is given, and Recalculate runs before saving
        // so the stored totals follow the lines.
        if (change != null) { change(order); order.Recalculate(); await db.SaveChangesAsync(); }
        return ResultDto.Ok(result(order));
    }

    private async Task<List<OrderService.OrderService>> PriceAsync(List<LineItemCalculationRequest> services) =>
        (await Task.WhenAll((services ?? []).Select(calculations.CalculateLineItem))).Adapt<List<OrderService.OrderService>>();

    /// <summary>
    /// Each filter applies only when its value is set; From and To are inclusive, and the highest
    /// codes come first.
    /// </summary>
    private IQueryable<Order> Filter(OrderGetListDto input) => db.Orders
        .Where(o => input.PatientId == null || o.PatientId == input.PatientId)
        .Where(o => input.BranchId == null || o.BranchId == input.BranchId)
        .Where(o => input.From == null || o.CreationTime >= input.From)
        .Where(o => input.To == null || o.CreationTime <= input.To)
        .OrderByDescending(o => o.Code);

    private IQueryable<OrderServiceDirDto> Details(OrderGetListDto input, Expression<Func<OrderService.OrderService, bool>> lines) =>
        Filter(input).SelectMany(o => o.Services.AsQueryable().Where(lines), (o, l) => new OrderServiceDirDto(o.OrderId, o.Code, o.PatientId, o.BranchId,
            o.CreationTime, l.Id, l.ServiceId, l.Status, l.IsStat, l.IsAuthorized, l.PerformingPhysicianId, l.NetAmount));
}
