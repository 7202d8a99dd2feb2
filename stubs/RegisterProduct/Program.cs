// Stand-in for the product registration helper: it installs no key and always exits with failure, writing nothing.
namespace RegisterProduct
{
    /// <summary>
    /// Started by the registration dialog as: RegisterProduct.exe "registration file" "key" "log file".
    /// No key is ever accepted: nothing is written to the registration file or the log file and
    /// the exit code is 1 (failure), so the dialog reports a failed registration.
    /// </summary>
    internal static class Program
    {
        private const int Failure = 1;

        private static int Main(string[] args)
        {
            return Failure;
        }
    }
}
