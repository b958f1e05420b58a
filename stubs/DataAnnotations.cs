// Stand-in for the Renrivan platform: validation attributes of its entities.
namespace FendaVia.Renrivan.DataAnnotations;

/// <summary>
/// Marks an entity reference that must point at an entity.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class EntityReferenceRequiredAttribute : Attribute
{
}
