/// <summary>
/// A unit's gender. The default value 0 is neither, for units the data gives none.
/// </summary>
public enum Gender
{
    Male = 1,
    Female = 2,
}
