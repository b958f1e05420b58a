namespace FendaVia.Renrivan.Connectors.Database;

/// <summary>
/// Changing this namespace stops previously serialized contracts from being read back.
/// </summary>
internal static class Consts
{
    /// <summary>
    /// The namespace for all DataContracts. Should be the same
    /// for the entire service.
    /// </summary>
    public const string DataContractNamespace = "http://schemas.vendor.example/platform/1.0.0";
}
