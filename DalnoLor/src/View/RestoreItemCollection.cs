/*
 * Observable list of RestoreItem rows for binding to a list view.
 */
using System.Collections.ObjectModel;

namespace DalnoLor.View
{
    public class RestoreItemCollection : ObservableCollection<RestoreItem>
    {
        public RestoreItemCollection() : base()
        {
        }
    }
}
