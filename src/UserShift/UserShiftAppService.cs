/*
 * Lists shifts, ends a shift and reads a balance straight from RisDbContext, wrapping each answer
 * in ResultDto. UserShift adds nothing to UserShiftDto, so the entity and its DTO share the same
 * properties, and Adapt maps them one to one.
 */
namespace Melteria.Ris.UserShift;

public interface IUserShiftAppService
{
    Task<ResultDto<PagedResultDto<UserShiftDto>>> GetListAsync(UserShiftGetListDto input);
    Task<ResultDto<UserShiftDto>> EndShiftAsync(Guid userShiftId);
    Task<ResultDto<decimal>> GetUserBalanceAsync(Guid userId, string userName);
}

public class UserShiftDto
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; }
    public bool IsOpen { get; set; }
    public decimal Balance { get; set; }
    public DateTime StartTime { get; set; }
}

public record UserShiftGetListDto(Guid? UserId, bool? IsOpen) : PagedResultRequestDto;

public class UserShift : UserShiftDto { }

public class UserShiftAppService(RisDbContext db) : IUserShiftAppService, ITransientDependency
{
    public Task<ResultDto<PagedResultDto<UserShiftDto>>> GetListAsync(UserShiftGetListDto input) => db.UserShifts
        .Where(s => input.UserId == null || s.UserId == input.UserId)
        .Where(s => input.IsOpen == null || s.IsOpen == input.IsOpen)
        .OrderByDescending(s => s.StartTime)
        .ToPagedResultAsync(input, s => s.Adapt<UserShiftDto>());

    public async Task<ResultDto<UserShiftDto>> EndShiftAsync(Guid userShiftId)
    {
        // A missing shift and an already closed one fail alike, so ending a shift twice reports
        // failure the second time.
        if (await db.UserShifts.FindAsync(userShiftId) is not { IsOpen: true } shift) return ResultDto.Fail<UserShiftDto>("Shift not found or already ended.");
        shift.IsOpen = false;
        await db.SaveChangesAsync();
        return ResultDto.Ok(shift.Adapt<UserShiftDto>());
    }

    public async Task<ResultDto<decimal>> GetUserBalanceAsync(Guid userId, string userName)
    {
        // An empty userId switches the match to the user name. If no shift is open, the balance is
        // zero rather than a failure.
        var shift = await db.UserShifts.FirstOrDefaultAsync(s => s.IsOpen && (userId == Guid.Empty ? s.UserName == userName : s.UserId == userId));
        return ResultDto.Ok(shift?.Balance ?? 0);
    }
}
