using System;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
    [Guid("6B57260B-B7E8-41C5-AB76-5E942853BD4A")]
    public partial class PartChangedEventArgs : EventArgs
    {
        PartChangedAction eAction;
        GdtObject oGdtObject;

        // The main constructor for this class, when instantiated the
        // 'action' that took place on on the 'gdtobject' will be set 
        // in the ChangedObject and Action property.
        public PartChangedEventArgs(PartChangedAction action, GdtObject gdtobject)
        {
            eAction = action;
            oGdtObject = gdtobject;
        }

        /// <summary>
        /// Read-only and set only by the constructor, so handlers all see the same action and
        /// object.
        /// </summary>
        public PartChangedAction Action
        {
            get { return eAction; }
        }

        public MidaVex.GdtAnalysis.GdtObject ChangedObject
        {
            get { return oGdtObject; }
        }
    }
}
