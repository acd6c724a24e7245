/// <summary>
/// The hook for the game's hidden dialogue. No decoder is included here: Decrypt gives back what it
/// is given, no cipher is ever found, and Test does nothing.
/// </summary>
public static class SimpleCryptoUtil
{
    /// <summary>
    /// Gives the text back unchanged.
    /// </summary>
    public static string Decrypt(string text)
    {
        return text;
    }

    /// <summary>
    /// Always false: there is no cipher.
    /// </summary>
    public static bool CipherExists()
    {
        return false;
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    public static void Test()
    {
    }
}
