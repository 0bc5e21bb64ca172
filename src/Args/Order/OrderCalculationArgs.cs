/*
 * Records for pricing orders: a request names a service, coverage plan and quantity, a line result
 * repeats them with its amounts, and an order result gathers the priced lines with summed totals.
 */
namespace Melteria.Ris.Args.Order;

public record LineItemCalculationRequest(Guid ServiceId, Guid CoveragePlanId, int Quantity);

public record LineItemCalculationResult(Guid ServiceId, Guid CoveragePlanId, int Quantity, decimal Total, decimal PaidByProvider, decimal Discount, decimal NetAmount)
    : LineItemCalculationRequest(ServiceId, CoveragePlanId, Quantity);

public record OrderCalculationResult(List<LineItemCalculationResult> Lines, decimal Total, decimal PaidByProvider, decimal Discount, decimal ExtraDiscountAmount, decimal NetAmount);
