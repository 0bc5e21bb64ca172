/*
 * Holds the RIS tables in one EF Core context and adds two lookups: an order with its service
 * lines, and the caller's open shift, created on demand. CurrentUser reads the caller's id and
 * name from the claims of the current request, and GetOpenShiftAsync stores both on any new shift.
 */
using System.Security.Claims;

namespace Melteria.Ris;

public class RisDbContext(DbContextOptions<RisDbContext> options) : DbContext(options)
{
    public DbSet<Order.Order> Orders { get; set; }
    public DbSet<OrderService.OrderService> OrderServices { get; set; }
    public DbSet<Reservation.Reservation> Reservations { get; set; }
    public DbSet<PatientRefund.PatientRefund> PatientRefunds { get; set; }
    public DbSet<PatientRefund.PatientRefundReason> PatientRefundReasons { get; set; }
    public DbSet<UserShift.UserShift> UserShifts { get; set; }
    public DbSet<Settings.RisUserPreferences> UserPreferences { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.Entity<Order.Order>()
        .OwnsMany(o => o.Attachments, b => b.ToJson()).OwnsMany(o => o.MedicalAttachments, b => b.ToJson()).OwnsMany(o => o.ExtraInputs, b => b.ToJson());

    public Task<Order.Order> FindOrderAsync(Guid id) => Orders.Include(o => o.Services).FirstOrDefaultAsync(o => o.OrderId == id);

    public async Task<UserShift.UserShift> GetOpenShiftAsync(CurrentUser user)
    {
        var shift = await UserShifts.FirstOrDefaultAsync(s => s.UserId == user.Id && s.IsOpen);
        // The new shift is only tracked, and reaches the database on the caller's next
        // SaveChangesAsync.
        if (shift == null) UserShifts.Add(shift = new() { UserId = user.Id, UserName = user.UserName, IsOpen = true, StartTime = DateTime.Now });
        return shift;
    }
}

public class CurrentUser(IHttpContextAccessor httpContextAccessor) : ITransientDependency
{
    public Guid Id => Guid.Parse(httpContextAccessor.HttpContext.User.FindFirstValue(ClaimTypes.NameIdentifier));

    public string UserName => httpContextAccessor.HttpContext.User.Identity.Name;
}
