// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the request to show the sign-in page; the app answers with SetHandled.
using System;
using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    public class ShowAuthPortalEventArgs : EventArgs
    {
        private readonly TaskCompletionSource<AuthPortalResult> _result = new TaskCompletionSource<AuthPortalResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<AuthPortalResult> Result => _result.Task;

        public void SetHandled(AuthPortalResult result) => _result.TrySetResult(result);
    }
}
