/*
 * Names four symmetric ciphers; DES has value zero and so is the default.
 */
namespace TeltaZo
{
    public enum EncryptionAlgorithm
    {
        DES,
        Rc2,
        Rijndael,
        TripleDes
    }
}
