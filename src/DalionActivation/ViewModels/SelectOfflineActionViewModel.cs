/*
 * Forwards two button calls to the actions given to its constructor, one creating a C2V and one
 * applying a V2C.
 */
using System;

namespace Caldato.DalionActivation.ViewModels
{
    public class SelectOfflineActionViewModel
    {
        private Action _createC2V;
        private Action _applyV2C;
        public SelectOfflineActionViewModel(Action createC2V, Action applyV2C)
        {
            _createC2V = createC2V;
            _applyV2C = applyV2C;
            
        }
        public void CreateC2V() { _createC2V.Invoke(); }
        public void ApplyV2C() { _applyV2C.Invoke(); }
    }
}
