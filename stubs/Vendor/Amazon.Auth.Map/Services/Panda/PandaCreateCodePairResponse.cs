// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the answer to the CreateCodePair call.
namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaCreateCodePairResponse : PandaHttpResponse
    {
        public CodePair code_pair { get; set; }
    }
}
