namespace PEAK_AIO;

/// <summary>
/// How a biome's variant is chosen: one BiomeVariant object by its exact name, or the VariantObjects
/// whose names hold the variant's name.
/// </summary>
public enum VariantSelectionType
{
    BiomeVariant,
    VariantObject
}
