/// <summary>
/// Declares an entry point whose Main accepts command-line arguments and does nothing.
/// </summary>
public class DatabaseAccess
{
    public static void Main (string[] args)
    {
    }
}
