using Melteria.Ris.Order;

namespace Melteria.Ris.OrderService;

public interface IOrderServiceAppService
{
    Task<ResultDto<OrderServiceDto>> GetAsync(Guid id);
    Task<ResultDto<List<Guid>>> GetOrderCoveragePlanIdsAsync(Guid orderId);
    Task<ResultDto<PagedResultDto<OrderServiceDto>>> GetListAsync(OrderServiceGetListDto input);
    Task<ResultDto<OrderServiceDto>> CreateAsync(CreateOrderServiceDto input);
    Task<ResultDto<OrderServiceDto>> UpdateAsync(Guid id, UpdateOrderServiceDto input);
    Task<ResultDto> ChangeStatusAsync(Guid id, OrderServiceStatusEnum status);
    Task<ResultDto<OrderServiceDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason);
    Task<ResultDto> AssignPerformingPhysicianAsync(AssignPerformingPhysicianDto assignPerformingPhysicianDto);
    Task<ResultDto> ChangePriorityAsync(Guid id, bool stat);
    Task<ResultDto> AuthorizeAsync(Guid id);
    Task<ResultDto<string>> GetOrderServiceCommentAsync(Guid id);
    Task<ResultDto<bool>> UpdateOrderServiceCommentAsync(Guid id, string newComment);
    Task<ResultDto<bool>> UpdateOrderServiceStartProcedureAsync(Guid id);
    Task<ResultDto<bool>> UpdateOrderServiceEndProcedureAsync(Guid id);
    Task<ResultDto<bool>> UpdateOrderServiceResetProcedureAsync(Guid id);
}

public class OrderServiceDto
{
    public Guid Id { get; set; }
    public Guid OrderId { get; set; }
    public Guid ServiceId { get; set; }
    public Guid CoveragePlanId { get; set; }
    public int Quantity { get; set; }
    public decimal Total { get; set; }
    public decimal PaidByProvider { get; set; }
    public decimal Discount { get; set; }
    public decimal NetAmount { get; set; }
    public OrderServiceStatusEnum Status { get; set; }
    public bool IsStat { get; set; }
    public bool IsAuthorized { get; set; }
    public Guid? PerformingPhysicianId { get; set; }
    public string Comment { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string CancellationReason { get; set; }
}

public record OrderServiceGetListDto(Guid? OrderId, OrderServiceStatusEnum? Status) : PagedResultRequestDto;

public record UpdateOrderServiceDto(Guid CoveragePlanId, int Quantity);

public record CreateOrderServiceDto(Guid OrderId, Guid ServiceId, Guid CoveragePlanId, int Quantity, bool IsStat);

public record AssignPerformingPhysicianDto(Guid OrderServiceId, Guid PhysicianId);

public class OrderService : OrderServiceDto { }
