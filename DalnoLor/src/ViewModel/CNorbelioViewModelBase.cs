/*
 * Base for the view models: the constructor takes the shared model object from
 * App.GetAbsoluteModel into Model, GetString forwards localization lookups to it, and Dispose,
 * also called by the finalizer, only suppresses finalization.
 */
using System;
using moviecreatormodel;
using Microsoft.Practices.Prism.ViewModel;

namespace DalnoLor.ViewModel
{
    //Modelの読み込みなんかをやっていいはず！ベースだから
    public class CNorbelioViewModelBase : NotificationObject, IDisposable
    {
        public CNorbelioViewModelBase()
        {
            Model = App.GetAbsoluteModel();
        }
        ~CNorbelioViewModelBase()
        {
            Dispose();
        }
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public string GetString(string LocalizeIdStr)
        {
            return Model.GetString(LocalizeIdStr);
        }

        protected CQuaroNex Model;
    }
}
