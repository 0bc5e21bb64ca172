/*
 * Builds dashboard chart data from orders, reservations and masterdata. Branch targets compare
 * each branch's monthly target with the net amount of its uncancelled orders created that month.
 * Utilization counts one day's reservations per modality against that modality's capacity. The
 * heat map counts reservations by weekday and hour. Both reservation queries share one helper that
 * leaves out cancelled reservations.
 */
using Melteria.Masterdata;

namespace Melteria.Ris.Dashboard;

public interface IDashboardAppService
{
    Task<ResultDto<List<TargetChartDto>>> GetTargetsListAsync(DateTime date, List<Guid> branchIds);
    Task<ResultDto<List<UtilizationChartDto>>> GetUtilizationListAsync(DateTime date, Guid modalityGroupId);
    Task<ResultDto<List<UtilizationHeatMapChartDto>>> GetUtilizationHeatMapListAsync(GetHeatMapList input);
}

public record TargetChartDto(Guid BranchId, decimal Target, decimal Achieved);

public record UtilizationChartDto(Guid ModalityId, int Capacity, int Reserved);

public record UtilizationHeatMapChartDto(DayOfWeek DayOfWeek, int Hour, int Count);

public record GetHeatMapList(DateTime From, DateTime To, Guid? BranchId);

public class DashboardAppService(RisDbContext db, MasterdataAppService masterdata) : IDashboardAppService, ITransientDependency
{
    public async Task<ResultDto<List<TargetChartDto>>> GetTargetsListAsync(DateTime date, List<Guid> branchIds)
    {
        // First instant of the requested month; orders count from here up to, but not including,
        // the first instant of the next month, so any date in a month covers that whole month.
        var month = new DateTime(date.Year, date.Month, 1);
        var orders = await db.Orders
            .Where(o => !o.IsCancelled && branchIds.Contains(o.BranchId) && o.CreationTime >= month && o.CreationTime < month.AddMonths(1))
            .ToListAsync();
        // One entry per requested branch, in request order; a branch with no matching orders gets
        // an achieved amount of 0.
        return ResultDto.Ok(branchIds
            .Select(b => new TargetChartDto(b, masterdata.GetBranchMonthlyTarget(b), orders.Where(o => o.BranchId == b).Sum(o => o.NetAmount)))
            .ToList());
    }

    public async Task<ResultDto<List<UtilizationChartDto>>> GetUtilizationListAsync(DateTime date, Guid modalityGroupId)
    {
        // Covers the whole calendar day of date, from midnight to one tick before the next
        // midnight, because the helper's bounds are both inclusive.
        var reservations = await Reservations(date.Date, date.Date.AddDays(1).AddTicks(-1)).ToListAsync();
        // Each masterdata entry's Key becomes the modality id and its Value the capacity; a
        // modality with no reservations reports 0 reserved.
        return ResultDto.Ok(masterdata.GetModalities(modalityGroupId)
            .Select(m => new UtilizationChartDto(m.Key, m.Value, reservations.Count(r => r.ModalityId == m.Key)))
            .ToList());
    }

    public async Task<ResultDto<List<UtilizationHeatMapChartDto>>> GetUtilizationHeatMapListAsync(GetHeatMapList input)
    {
        var dates = await Reservations(input.From, input.To)
            .Where(r => input.BranchId == null || r.BranchId == input.BranchId)
            .Select(r => r.Date)
            .ToListAsync();
        // Only weekday/hour pairs with at least one reservation appear; e.g. two Monday
        // reservations at 9:15 and 9:40 give the single entry (Monday, 9, 2).
        return ResultDto.Ok(dates.GroupBy(d => (d.DayOfWeek, d.Hour))
            .Select(g => new UtilizationHeatMapChartDto(g.Key.DayOfWeek, g.Key.Hour, g.Count()))
            .ToList());
    }

    /// <summary>
    /// Shared base query: every status except Cancelled, with from and to both inclusive.
    /// </summary>
    private IQueryable<Reservation.Reservation> Reservations(DateTime from, DateTime to) =>
        db.Reservations.Where(r => r.Status != ReservationStatusEnum.Cancelled && r.Date >= from && r.Date <= to);
}
