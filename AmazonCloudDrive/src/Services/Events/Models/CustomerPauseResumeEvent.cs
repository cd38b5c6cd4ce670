/*
 * Worker-manager event carrying the customer's pause or resume click as a settable CustomerClicked
 * value supplied at construction.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class CustomerPauseResumeEvent : WorkerManagerEvent
    {
        public CustomerClicked CustomerPauseResumeState { get; set; }
        
        public CustomerPauseResumeEvent(CustomerClicked customerPauseResumeState)
        {
            CustomerPauseResumeState = customerPauseResumeState;
        }
    }
}
