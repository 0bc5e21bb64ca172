/*
 * Keeps refund reasons and patient refunds. CreateRefundAsync adds a named refund reason.
 * RefundAsync records a refund against an account under an existing reason and takes the amount
 * off the current user's open shift balance in the same save. GetListAsync pages refunds newest
 * first, optionally for one account.
 */
namespace Melteria.Ris.PatientRefund;

public interface IPatientRefundAppService
{
    Task<ResultDto<PatientRefundReasonDto>> CreateRefundAsync(PatientRefundReasonDto input);
    Task<ResultDto<PagedResultDto<PatientRefundDto>>> GetListAsync(PatientRefundGetListDto input);
    Task<ResultDto> RefundAsync(Guid accountId, decimal amount, Guid reasonId, string reason, string comment);
}

public class PatientRefundReasonDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}

public class PatientRefundDto
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
    public decimal Amount { get; set; }
    public Guid ReasonId { get; set; }
    public string Reason { get; set; }
    public string Comment { get; set; }
    public Guid UserId { get; set; }
    public DateTime CreationTime { get; set; }
}

public record PatientRefundGetListDto(Guid? AccountId) : PagedResultRequestDto;

public class PatientRefund : PatientRefundDto { }

public class PatientRefundReason : PatientRefundReasonDto { }

public class PatientRefundAppService(RisDbContext db, CurrentUser currentUser) : IPatientRefundAppService, ITransientDependency
{
    public async Task<ResultDto<PatientRefundReasonDto>> CreateRefundAsync(PatientRefundReasonDto input)
    {
        // Blank or whitespace-only names are refused.
        if (string.IsNullOrWhiteSpace(input.Name)) return ResultDto.Fail<PatientRefundReasonDto>("A refund reason needs a name.");
        // Add returns the tracked entry, and its entity is the instance that is saved and
        // returned.
        var reason = db.PatientRefundReasons.Add(new() { Name = input.Name }).Entity;
        await db.SaveChangesAsync();
        return ResultDto.Ok(reason.Adapt<PatientRefundReasonDto>());
    }

    public Task<ResultDto<PagedResultDto<PatientRefundDto>>> GetListAsync(PatientRefundGetListDto input) => db.PatientRefunds
        .Where(r => input.AccountId == null || r.AccountId == input.AccountId)
        .OrderByDescending(r => r.CreationTime)
        .ToPagedResultAsync(input, r => r.Adapt<PatientRefundDto>());

    public async Task<ResultDto> RefundAsync(Guid accountId, decimal amount, Guid reasonId, string reason, string comment)
    {
        // Failures return a ResultDto with only a Message set.
        if (amount <= 0) return new ResultDto { Message = "The amount must be above zero." };
        // The reason must exist before anything is written.
        if (await db.PatientRefundReasons.FindAsync(reasonId) is not { } refundReason) return new ResultDto { Message = "Refund reason not found." };
        // When no reason text is given, the reason's name is stored; the refund is stamped with
        // the current user and the local time.
        db.PatientRefunds.Add(new PatientRefund { AccountId = accountId, Amount = amount, ReasonId = reasonId, Reason = reason ?? refundReason.Name,
            Comment = comment, UserId = currentUser.Id, CreationTime = DateTime.Now });
        (await db.GetOpenShiftAsync(currentUser)).Balance -= amount;
        await db.SaveChangesAsync();
        return new ResultDto { IsSuccess = true };
    }
}
