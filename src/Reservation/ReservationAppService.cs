namespace Melteria.Ris.Reservation;

public interface IReservationAppService
{
    Task<ResultDto<List<ReservationDto>>> CreateAsync(CreateUpdateReservationDto input);
    Task<ResultDto> DeleteAsync(Guid id);
    Task<ResultDto<ReservationDto>> GetAsync(Guid id);
    Task<ResultDto<ReservationDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason);
    Task<ResultDto<Dictionary<Guid, List<Guid>>>> GetPatientReservedServicesIdsAsync(Guid patientId);
    Task<ResultDto<Dictionary<Guid, List<Guid>>>> GetPatientReservedServicesInSameBranchIdsAsync(Guid patientId, Guid reservationId);
    Task<ResultDto<Dictionary<Guid, List<Guid>>>> GetPatientReservedServicesInSameBranchIdsForConfirmationAsync(Guid patientId, Guid reservationId);
    Task<ResultDto<PagedResultDto<ReservationDto>>> GetListAsync(ReservationGetListDto input);
    Task<ResultDto> UpdateAsync(Guid id, CreateUpdateReservationDto input);
    Task<ResultDto<ReservationDto>> RescheduleAsync(Guid id, DateTime newDate);
    Task<ResultDto<ReservationDto>> ChangeStatusAsync(Guid id, ReservationStatusEnum status);
    Task<ResultDto> ChangeManyStatusAsync(string ids, IReadOnlyCollection<Guid> serviceIds, ReservationStatusEnum status);
}

public class ReservationDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public Guid BranchId { get; set; }
    public Guid ModalityId { get; set; }
    public DateTime Date { get; set; }
    public ReservationStatusEnum Status { get; set; }
    public List<Guid> ServiceIds { get; set; }
    public string CancellationReason { get; set; }
}

public record CreateUpdateReservationDto(Guid PatientId, Guid BranchId, DateTime Date, List<ReservationServiceDto> Services);

public record ReservationServiceDto(Guid ServiceId, Guid ModalityId);

public record ReservationGetListDto(Guid? PatientId, Guid? BranchId, DateTime? From, DateTime? To, ReservationStatusEnum? Status) : PagedResultRequestDto;

public class Reservation : ReservationDto { }
