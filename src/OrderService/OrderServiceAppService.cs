/*
 * Manages single ordered services, the lines of an order. It prices and adds them, reprices them,
 * and moves them through status, priority, authorization, physician, comment and procedure times.
 * Every change to an existing line goes through Change, which loads the whole order holding the
 * line, applies the change to that line and, for writes, recalculates the order and saves. Order
 * totals therefore follow line changes such as cancellation, while reads pass save as false and
 * leave the order untouched.
 */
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

/// <summary>
/// Amounts come from CalculateLineItem, where NetAmount is Total minus PaidByProvider minus
/// Discount.
/// </summary>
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

public class OrderServiceAppService(RisDbContext db, IOrderCalculationsAppService calculations) : IOrderServiceAppService, ITransientDependency
{
    private const string NotFound = "Ordered service not found.";

    /// <summary>
    /// Read through Change with save false, so nothing is recalculated or saved.
    /// </summary>
    public Task<ResultDto<OrderServiceDto>> GetAsync(Guid id) => Change(id, l => l.Adapt<OrderServiceDto>(), false);

    public async Task<ResultDto<List<Guid>>> GetOrderCoveragePlanIdsAsync(Guid orderId) =>
        ResultDto.Ok(await db.OrderServices.Where(l => l.OrderId == orderId).Select(l => l.CoveragePlanId).Distinct().ToListAsync());

    /// <summary>
    /// Both filters are optional; results are ordered by order id.
    /// </summary>
    public Task<ResultDto<PagedResultDto<OrderServiceDto>>> GetListAsync(OrderServiceGetListDto input) => db.OrderServices
        .Where(l => input.OrderId == null || l.OrderId == input.OrderId)
        .Where(l => input.Status == null || l.Status == input.Status)
        .OrderBy(l => l.OrderId)
        .ToPagedResultAsync(input, l => l.Adapt<OrderServiceDto>());

    public async Task<ResultDto<OrderServiceDto>> CreateAsync(CreateOrderServiceDto input)
    {
        // The order must exist before any pricing is done.
        if (await db.FindOrderAsync(input.OrderId) is not { } order) return ResultDto.Fail<OrderServiceDto>("Order not found.");
        // A missing price throws from CalculateLineItem before the line is attached.
        var line = (await calculations.CalculateLineItem(new(input.ServiceId, input.CoveragePlanId, input.Quantity))).Adapt<OrderService>();
        line.IsStat = input.IsStat;
        order.Services.Add(line);
        // The new line enters the order totals before saving.
        order.Recalculate();
        await db.SaveChangesAsync();
        return ResultDto.Ok(line.Adapt<OrderServiceDto>());
    }

    public async Task<ResultDto<OrderServiceDto>> UpdateAsync(Guid id, UpdateOrderServiceDto input)
    {
        // The line is read first for its ServiceId, since the input carries only the plan and the
        // quantity.
        if (await db.OrderServices.FindAsync(id) is not { } line) return ResultDto.Fail<OrderServiceDto>(NotFound);
        var priced = await calculations.CalculateLineItem(new(line.ServiceId, input.CoveragePlanId, input.Quantity));
        // Copies the new plan, quantity and amounts onto the line, then Change recalculates the
        // order; status, flags and times are left as they were.
        return await Change(id, l => priced.Adapt(l).Adapt<OrderServiceDto>());
    }

    /// <summary>
    /// Sets any status, with no check of the current one.
    /// </summary>
    public async Task<ResultDto> ChangeStatusAsync(Guid id, OrderServiceStatusEnum status) => await Change(id, l => l.Status = status);

    public Task<ResultDto<OrderServiceDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason) =>
        Change(id, l => { l.Status = OrderServiceStatusEnum.Cancelled; l.CancellationReason = reason?.Reason; return l.Adapt<OrderServiceDto>(); });

    public async Task<ResultDto> AssignPerformingPhysicianAsync(AssignPerformingPhysicianDto assignPerformingPhysicianDto) =>
        await Change(assignPerformingPhysicianDto.OrderServiceId, l => l.PerformingPhysicianId = assignPerformingPhysicianDto.PhysicianId);

    public async Task<ResultDto> ChangePriorityAsync(Guid id, bool stat) => await Change(id, l => l.IsStat = stat);

    public async Task<ResultDto> AuthorizeAsync(Guid id) => await Change(id, l => l.IsAuthorized = true);

    public Task<ResultDto<string>> GetOrderServiceCommentAsync(Guid id) => Change(id, l => l.Comment, false);

    public Task<ResultDto<bool>> UpdateOrderServiceCommentAsync(Guid id, string newComment) => Change(id, l => { l.Comment = newComment; return true; });

    public Task<ResultDto<bool>> UpdateOrderServiceStartProcedureAsync(Guid id) =>
        Change(id, l => { l.Status = OrderServiceStatusEnum.Started; l.StartTime = DateTime.Now; return true; });

    public async Task<ResultDto<bool>> UpdateOrderServiceEndProcedureAsync(Guid id)
    {
        // Only a Started line can be ended; a missing line also fails here, with this message
        // rather than not found.
        if ((await db.OrderServices.FindAsync(id))?.Status != OrderServiceStatusEnum.Started) return ResultDto.Fail<bool>("The procedure has not been started.");
        return await Change(id, l => { l.Status = OrderServiceStatusEnum.Performed; l.EndTime = DateTime.Now; return true; });
    }

    /// <summary>
    /// Returns the line to Ordered from any status and clears both procedure times.
    /// </summary>
    public Task<ResultDto<bool>> UpdateOrderServiceResetProcedureAsync(Guid id) =>
        Change(id, l => { l.Status = OrderServiceStatusEnum.Ordered; l.StartTime = l.EndTime = null; return true; });

    private async Task<ResultDto<T>> Change<T>(Guid id, Func<OrderService, T> change, bool save = true)
    {
        // Loads the order holding the line with all of its lines, so Recalculate sees the full
        // set.
        if (await db.Orders.Include(o => o.Services).FirstOrDefaultAsync(o => o.Services.Any(l => l.Id == id)) is not { } order)
            return ResultDto.Fail<T>(NotFound);
        // The change runs on the tracked line inside the order, and its return value becomes the
        // result.
        var result = change(order.Services.First(l => l.Id == id));
        // Writes recalculate the whole order before saving; reads skip both steps.
        if (save) { order.Recalculate(); await db.SaveChangesAsync(); }
        return ResultDto.Ok(result);
    }
}
