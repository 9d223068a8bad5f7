/*
 * Forwards three button calls to the actions given to its constructor. The rehost page passes its
 * key-list step as the create-H2H action.
 */
using System;

namespace Caldato.DalionActivation.ViewModels
{
    public class SelectRehostActionViewModel
    {
        private Action _createId;
        private Action _createH2H;
        private Action _applyH2H;
        public SelectRehostActionViewModel(Action createId, Action createH2H, Action applyH2H)
        {
            _createId = createId;
            _createH2H = createH2H;
            _applyH2H = applyH2H;

        }
        public void CreateId() { _createId.Invoke(); }
        public void CreateH2H() { _createH2H.Invoke(); }
        public void ApplyH2H() { _applyH2H.Invoke(); }
    }
}
