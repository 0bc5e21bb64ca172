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
