// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the signed-in customer's profile.
namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaGetUserProfileResponse : PandaHttpResponse
    {
        public string user_id { get; set; }

        public string email { get; set; }

        public string name { get; set; }

        public string postal_code { get; set; }

        public string mobile_number { get; set; }
    }
}
