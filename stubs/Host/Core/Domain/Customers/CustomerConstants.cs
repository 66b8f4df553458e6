// Stand-in for the host platform's customer constants: the upload limits of customer files.
namespace Nop.Core.Domain.Customers
{
    public static class CustomerConstants
    {
        public const int MaxUploadSizeMB = 10;
        /// <summary>Characters a file title may not hold, separated by spaces.</summary>
        public const string FileTitleForbiddenCharacters = "< > : \" / \\ | ? *";
    }
}
