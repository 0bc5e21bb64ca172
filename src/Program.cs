/*
 * Starts the web host: registers and initializes the application module, creates the database
 * schema if it does not exist, adds authentication and authorization, then maps controllers and
 * runs.
 */
using Melteria.Ris;

var builder = WebApplication.CreateBuilder(args);
var application = builder.Services.AddApplication<RisHttpApiHostModule>();
var app = builder.Build();
application.Initialize(app.Services);
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<RisDbContext>().Database.EnsureCreated();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program;
