/*
 * Prices order lines and whole orders from masterdata prices. A line's total and provider share
 * are unit amounts times quantity, and its discount is either a percentage of what remains after
 * the provider share or a fixed amount per unit. CalculateOrder prices every line, then runs
 * Recalculate on an unsaved Order so its totals follow the rules for stored orders.
 */
using FluentResults;
using Melteria.Masterdata;
using Melteria.Ris.Args.Order;
using Volo.Abp;

namespace Melteria.Ris.Order;

public class OrderCalculationsAppService(MasterdataAppService masterdata) : IOrderCalculationsAppService, ITransientDependency
{
    public async Task<LineItemCalculationResult> CalculateLineItem(LineItemCalculationRequest request)
    {
        var price = await GetServicePrice(request.ServiceId, request.CoveragePlanId);
        // A service with no price under the plan throws here, carrying GetServicePrice's message.
        if (price.IsFailed) throw new UserFriendlyException(price.Errors[0].Message);
        var (unitPrice, paidByProvider, discount, isPercentageDiscount) = price.Value;
        var total = unitPrice * request.Quantity;
        paidByProvider *= request.Quantity;
        // E.g. unit price 200, provider 50, quantity 2 give total 400 and provider 100; a 10
        // percent discount is (400 - 100) * 10 / 100 = 30, net 270; a fixed discount of 5 becomes
        // 10, net 290.
        discount = isPercentageDiscount ? (total - paidByProvider) * discount / 100 : discount * request.Quantity;
        return new(request.ServiceId, request.CoveragePlanId, request.Quantity, total, paidByProvider, discount, total - paidByProvider - discount);
    }

    public Task<Result<(decimal price, decimal paidByProvider, decimal discount, bool IsPercentageDiscount)>> GetServicePrice(Guid serviceId, Guid coveragePlanId) =>
        Task.FromResult(masterdata.GetServicePrice(serviceId, coveragePlanId) is { } price
            ? Result.Ok((price.Price, price.PaidByProvider, price.Discount, price.IsPercentageDiscount))
            : Result.Fail<(decimal, decimal, decimal, bool)>($"No price for service {serviceId} under plan {coveragePlanId}."));

    public async Task<OrderCalculationResult> CalculateOrder(LineItemCalculationRequest[] services, decimal extraDiscount, bool IsPercentageDiscount)
    {
        var lines = (await Task.WhenAll(services.Select(CalculateLineItem))).ToList();
        var order = new Order { ExtraDiscount = extraDiscount, IsPercentageDiscount = IsPercentageDiscount, Services = lines.Adapt<List<OrderService.OrderService>>() };
        order.Recalculate();
        return new(lines, order.Total, order.PaidByProvider, order.Discount, order.ExtraDiscountAmount, order.NetAmount);
    }
}
