/*
 * Manages reservations: creation split by modality, reading, listing, updating, rescheduling,
 * cancelling, bulk status changes, and lookups of a patient's open reservations with their
 * services. Single-reservation changes go through Change, which loads by id, applies the change
 * and saves. Fill copies input onto a reservation and takes the modality from its first service.
 * The reserved-services lookups map each matching reservation id to its service ids.
 */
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

public class ReservationAppService(RisDbContext db) : IReservationAppService, ITransientDependency
{
    private const string NotFound = "Reservation not found.";

    public async Task<ResultDto<List<ReservationDto>>> CreateAsync(CreateUpdateReservationDto input)
    {
        // At least one service is needed; null and empty lists are refused.
        if (input.Services is not { Count: > 0 }) return ResultDto.Fail<List<ReservationDto>>("A reservation needs a service.");
        // One reservation per modality, each with the same patient, branch and date; e.g. services
        // A and B on one modality and C on another give two reservations holding [A, B] and [C].
        var reservations = input.Services.GroupBy(s => s.ModalityId).Select(g => Fill(new(), input with { Services = g.ToList() })).ToList();
        db.Reservations.AddRange(reservations);
        // All reservations are saved in one call.
        await db.SaveChangesAsync();
        return ResultDto.Ok(reservations.Adapt<List<ReservationDto>>());
    }

    /// <summary>
    /// Change removes the reservation and its save deletes it; the removed reservation is still
    /// mapped and returned.
    /// </summary>
    public async Task<ResultDto> DeleteAsync(Guid id) => await Change(id, r => db.Reservations.Remove(r));

    /// <summary>
    /// A no-op change, so this only reads the reservation.
    /// </summary>
    public Task<ResultDto<ReservationDto>> GetAsync(Guid id) => Change(id, r => { });

    public Task<ResultDto<ReservationDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason) =>
        Change(id, r => { r.Status = ReservationStatusEnum.Cancelled; r.CancellationReason = reason?.Reason; });

    /// <summary>
    /// With no reservation to compare against, every Reserved or Confirmed reservation of the
    /// patient is returned, across all branches.
    /// </summary>
    public Task<ResultDto<Dictionary<Guid, List<Guid>>>> GetPatientReservedServicesIdsAsync(Guid patientId) => ReservedAsync(patientId, null, false);

    public Task<ResultDto<Dictionary<Guid, List<Guid>>>> GetPatientReservedServicesInSameBranchIdsAsync(Guid patientId, Guid reservationId) =>
        ReservedAsync(patientId, reservationId, false);

    public Task<ResultDto<Dictionary<Guid, List<Guid>>>> GetPatientReservedServicesInSameBranchIdsForConfirmationAsync(Guid patientId, Guid reservationId) =>
        ReservedAsync(patientId, reservationId, true);

    /// <summary>
    /// All filters are optional, From and To are inclusive, and the earliest date comes first.
    /// </summary>
    public Task<ResultDto<PagedResultDto<ReservationDto>>> GetListAsync(ReservationGetListDto input) => db.Reservations
        .Where(r => input.PatientId == null || r.PatientId == input.PatientId)
        .Where(r => input.BranchId == null || r.BranchId == input.BranchId)
        .Where(r => input.From == null || r.Date >= input.From)
        .Where(r => input.To == null || r.Date <= input.To)
        .Where(r => input.Status == null || r.Status == input.Status)
        .OrderBy(r => r.Date)
        .ToPagedResultAsync(input, r => r.Adapt<ReservationDto>());

    /// <summary>
    /// Unlike CreateAsync, the services are not split: the reservation takes the first service's
    /// modality and all given service ids, so Services needs at least one item.
    /// </summary>
    public async Task<ResultDto> UpdateAsync(Guid id, CreateUpdateReservationDto input) => await Change(id, r => Fill(r, input));

    /// <summary>
    /// Changes only the date; the status stays as it was.
    /// </summary>
    public Task<ResultDto<ReservationDto>> RescheduleAsync(Guid id, DateTime newDate) => Change(id, r => r.Date = newDate);

    /// <summary>
    /// Sets any status, with no check of the current one.
    /// </summary>
    public Task<ResultDto<ReservationDto>> ChangeStatusAsync(Guid id, ReservationStatusEnum status) => Change(id, r => r.Status = status);

    public async Task<ResultDto> ChangeManyStatusAsync(string ids, IReadOnlyCollection<Guid> serviceIds, ReservationStatusEnum status)
    {
        // Any part that does not parse as a Guid stops the whole call before anything changes.
        var parsed = $"{ids}".Split(',').Select(id => Guid.TryParse(id, out var guid) ? guid : (Guid?)null).ToList();
        if (parsed.Contains(null)) return new ResultDto { Message = $"'{ids}' holds a malformed id." };
        // Well-formed ids that match no reservation are ignored.
        foreach (var reservation in await db.Reservations.Where(r => parsed.Contains(r.Id)).ToListAsync())
        {
            reservation.Status = status;
            // With a non-empty serviceIds, each reservation keeps only its service ids found
            // there, e.g. [A, B, C] with [B, D] becomes [B]; a null or empty serviceIds leaves
            // them unchanged.
            if (serviceIds is { Count: > 0 }) reservation.ServiceIds = reservation.ServiceIds.Where(serviceIds.Contains).ToList();
        }
        await db.SaveChangesAsync();
        return new ResultDto { IsSuccess = true };
    }

    /// <summary>
    /// Requires input.Services to hold at least one item, which CreateAsync ensures for each group.
    /// </summary>
    private static Reservation Fill(Reservation reservation, CreateUpdateReservationDto input)
    {
        // The input's matching properties are copied first; modality and service ids are then set
        // from Services.
        input.Adapt(reservation);
        reservation.ModalityId = input.Services[0].ModalityId;
        reservation.ServiceIds = input.Services.Select(s => s.ServiceId).ToList();
        return reservation;
    }

    private async Task<ResultDto<ReservationDto>> Change(Guid id, Action<Reservation> change)
    {
        // An unknown id fails before the change runs.
        if (await db.Reservations.FindAsync(id) is not { } reservation) return ResultDto.Fail<ReservationDto>(NotFound);
        change(reservation);
        await db.SaveChangesAsync();
        return ResultDto.Ok(reservation.Adapt<ReservationDto>());
    }

    private async Task<ResultDto<Dictionary<Guid, List<Guid>>>> ReservedAsync(Guid patientId, Guid? reservationId, bool forConfirmation)
    {
        var current = await db.Reservations.FindAsync(reservationId ?? Guid.Empty);
        // A given id that matches no reservation fails; otherwise current is the reservation the
        // others are compared against.
        if (reservationId != null && current == null) return ResultDto.Fail<Dictionary<Guid, List<Guid>>>(NotFound);
        // Reserved or Confirmed only, relying on the enum's declared order, where both come before
        // Arrived and Cancelled.
        var reserved = await db.Reservations.Where(r => r.PatientId == patientId && r.Status <= ReservationStatusEnum.Confirmed).ToListAsync();
        return ResultDto.Ok(reserved
            .Where(r => current == null || r.BranchId == current.BranchId && r.Id != current.Id
                && (!forConfirmation || r.Status == ReservationStatusEnum.Reserved && r.Date.Date == current.Date.Date))
            .ToDictionary(r => r.Id, r => r.ServiceIds));
    }
}
