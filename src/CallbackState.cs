/*
 * Pairs a callback with the state object it should receive, so Execute can run it later; a null
 * callback makes Execute do nothing.
 */
namespace VALMEBEX
{
    public class CallbackState
    {
        public SingleAction<object> Callback { get; set; }
        public object State { get; set; }
        public CallbackState(SingleAction<object> callback, object state)
        {
            Callback = callback;
            State = state;
        }
        public void Execute()
        {
            if (Callback != null)
            {
                Callback(State);
            }
        }
    }
}
