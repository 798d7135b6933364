namespace QuanoRia
{
    /// <summary>
    /// App-wide events that tell pages their data can be loaded.
    /// </summary>
    public class EventHandlers
    {
        public delegate void LoadedEventHandler();
        public event LoadedEventHandler OnAllListsLoaded;
        public event LoadedEventHandler OnRequestsLoaded;

        public void LoadAllLists()
        {
            OnAllListsLoaded?.Invoke();
        }

        public void LoadRequests()
        {
            OnRequestsLoaded?.Invoke();
        }
    }
}
