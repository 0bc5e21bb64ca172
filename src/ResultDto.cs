/*
 * Wraps service answers in a success flag, a message and typed data. The extension pages any LINQ
 * query into such an answer: it fetches one slice of rows, then counts the whole query.
 */
namespace Melteria.Ris;

public class ResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }

    public static ResultDto<T> Ok<T>(T data) => new() { IsSuccess = true, Data = data };

    /// <summary>
    /// IsSuccess stays false and Data keeps its default.
    /// </summary>
    public static ResultDto<T> Fail<T>(string message) => new() { Message = message };
}

public class ResultDto<T> : ResultDto
{
    public T Data { get; set; }
}

public static class RisQueryableExtensions
{
    public static async Task<ResultDto<PagedResultDto<TDto>>> ToPagedResultAsync<T, TDto>(this IQueryable<T> query, PagedResultRequestDto input, Func<T, TDto> map)
    {
        var items = await query.Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync();
        // The count ignores Skip and Take: with SkipCount 20, MaxResultCount 10 and 35 rows, Items
        // holds 10 and TotalCount is 35.
        return ResultDto.Ok(new PagedResultDto<TDto>(await query.CountAsync(), items.Select(map).ToList()));
    }
}
