// Stand-in for ABP's paged DTOs (Volo.Abp.Ddd.Application.Contracts), which no registry serves.
namespace Volo.Abp.Application.Dtos;

public record PagedResultRequestDto
{
    public int SkipCount { get; set; }
    public int MaxResultCount { get; set; } = 10;
}

public record PagedResultDto<T>(long TotalCount, IReadOnlyList<T> Items);
