// Stand-in for the Renrivan platform: the attributes and labels by which the platform shows and persists settings.
namespace FendaVia.Renrivan.Configuration;

/// <summary>
/// Marks a property that the platform persists with the settings of its entity.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ConfigurationPersistableAttribute : Attribute
{
}

/// <summary>
/// The display name of a type or property, read from a resource.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property)]
public sealed class LocalizableDisplayNameAttribute : Attribute
{
    public LocalizableDisplayNameAttribute(Type resourceType, string resourceName)
    {
    }
}

/// <summary>
/// The display name of an enum member, read from a resource.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class LocalizableEnumMemberDisplayNameAttribute : Attribute
{
    public LocalizableEnumMemberDisplayNameAttribute(Type resourceType, string resourceName)
    {
    }
}

/// <summary>
/// A text shown to the user.
/// </summary>
public sealed class LocalizableString
{
    private readonly string value;

    private LocalizableString(string value)
    {
        this.value = value;
    }

    public static LocalizableString Empty { get; } = new(string.Empty);

    public static LocalizableString FromString(string? value) => new(value ?? string.Empty);

    public override string ToString() => value;
}
