/*
 * Runs one acquisition under each of two registration contexts and expects the same per-tag
 * samples from both, with no errors.
 */
using FendaVia.Renrivan.Runtime;

namespace FendaVia.Renrivan.Connectors.Database.Tests;

public class RegistrationTests
{
    public static TheoryData<EntityApplicationModuleConfigurationBase> Registrations =>
        new() { new RuntimeInitializationContext(), new EntityApplicationModuleInitializationContext() };

    [Theory]
    [MemberData(nameof(Registrations))]
    public void A_registered_connector_acquires_the_samples_of_two_tags(EntityApplicationModuleConfigurationBase registration)
    {
        Acquisition result = Host.Acquire(Host.Connector(Host.Measures, Host.Template()), ["A", "B"], registration);

        // The array comparison also checks order, so tag A's two samples must arrive earliest
        // first.
        Assert.Equal([Host.Sample("2026-12-01 01:00:00", 1.5), Host.Sample("2026-12-01 02:00:00", 2.5)], result.Samples["A"]);
        Assert.Equal([Host.Sample("2026-12-01 03:00:00", 3)], result.Samples["B"]);
        Assert.Empty(result.Errors);
    }
}
