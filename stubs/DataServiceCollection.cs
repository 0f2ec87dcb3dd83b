// Stand-in for the phone platform's DataServiceCollection<T>.LoadAsync.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace System.Data.Services.Client
{
    public class DataServiceCollection<T> : ObservableCollection<T>
    {
        public event AsyncCompletedEventHandler LoadCompleted = delegate { };

        public void LoadAsync(IQueryable<T> query)
        {
            var dataServiceQuery = (DataServiceQuery<T>)query;
            dataServiceQuery.BeginExecute(result =>
            {
                // Here items and LoadCompleted come on the callback thread; the platform raises
                // them on the UI thread.
                lock (typeof(DataServiceCollection<>))
                {
                    Exception error = null;
                    try
                    {
                        foreach (var item in dataServiceQuery.EndExecute(result))
                        {
                            Add(item);
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    LoadCompleted(this, new AsyncCompletedEventArgs(error, false, null));
                }
            }, null);
        }
    }
}
