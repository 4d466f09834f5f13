// Stand-in for the LanroLia platform framework: the answer of a token check.
namespace LanroLia.Common.Authentication.DTO
{
    public class PlatformTokenInfo
    {
        public bool IsValid { get; set; }
    }
}
