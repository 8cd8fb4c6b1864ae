/*
 * Distinguishes plain post fields from file parameters; Field is explicitly zero.
 */
namespace oAuth
{
    public enum PostDataParamType
    {
        Field = 0,
        File
    }
}
