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
