// Stand-in for Unity.Services.Authentication.SignInOptions (Unity Gaming Services), written for this
// project: plain.
namespace Unity.Services.Authentication
{
    public class SignInOptions
    {
        public bool CreateAccount { get; set; } = true;
    }
}
