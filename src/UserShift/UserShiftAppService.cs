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
