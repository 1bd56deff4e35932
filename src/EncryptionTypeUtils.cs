/// <summary>
/// Closes the EnumUtils helper over EncryptionType and adds no members of its own.
/// </summary>
public class EncryptionTypeUtils : EnumUtils<EncryptionType>
{
}
