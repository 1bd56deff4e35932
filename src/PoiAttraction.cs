/// <summary>
/// How strongly a point of interest draws a unit: from 0 (not at all) up to the attraction's
/// strength, on the same 0..1 scale as the townsfolk needs.
/// </summary>
public abstract class PoiAttraction
{
    protected PoiAttraction(PointOfInterestBase poi, float strength)
    {
        Poi = poi;
        Strength = strength;
    }

    public PointOfInterestBase Poi { get; private set; }
    public float Strength { get; private set; }

    public abstract float GetAttractionFor(EntityBase entity);
}
