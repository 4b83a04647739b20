/*
 * Declares an empty internal class whose only member is a parameterless constructor.
 */
using SHDocVw;

internal class Utils
{

    public Utils() {
    }

}
