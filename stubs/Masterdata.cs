// Stand-in for the Masterdata service, answering from masterdata.json.
using System.Text.Json;
using Volo.Abp.DependencyInjection;

namespace Melteria.Masterdata;

public record ServicePriceDto(decimal Price, decimal PaidByProvider, decimal Discount, bool IsPercentageDiscount);

public record MasterdataFile(Dictionary<Guid, Dictionary<Guid, ServicePriceDto>> Prices, Dictionary<Guid, decimal> BranchTargets, Dictionary<Guid, Dictionary<Guid, int>> ModalityGroups);

public class MasterdataAppService : ISingletonDependency
{
    private readonly MasterdataFile _data = JsonSerializer.Deserialize<MasterdataFile>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "masterdata.json")), JsonSerializerOptions.Web);

    public ServicePriceDto GetServicePrice(Guid serviceId, Guid coveragePlanId) => _data.Prices.GetValueOrDefault(serviceId)?.GetValueOrDefault(coveragePlanId);

    public decimal GetBranchMonthlyTarget(Guid branchId) => _data.BranchTargets.GetValueOrDefault(branchId);

    public Dictionary<Guid, int> GetModalities(Guid modalityGroupId) => _data.ModalityGroups.GetValueOrDefault(modalityGroupId) ?? [];
}
