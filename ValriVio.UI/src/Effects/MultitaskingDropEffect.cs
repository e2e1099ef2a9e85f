/*
 * Routing effect resolved by the name "ValriVio.MultitaskingDropEffect" that exposes Drop and
 * Working events. A platform effect registered under that name can call RaiseDrop with local
 * documents and RaiseWorking with a busy flag to notify shared subscribers; with no subscribers,
 * both calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using MvvmCross;
using ValriVio.Core.Models.Documents;

namespace ValriVio.UI.Effects
{
    [Preserve(AllMembers = true)]
    public class MultitaskingDropEffect : RoutingEffect
    {
        public event EventHandler<IEnumerable<ILocalDocumentModel>> Drop;
        public event EventHandler<bool> Working;

        public MultitaskingDropEffect() : base($"ValriVio.{nameof(MultitaskingDropEffect)}") { }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RaiseDrop(IEnumerable<ILocalDocumentModel> files)
            => Drop?.Invoke(this, files);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RaiseWorking(bool working)
            => Working?.Invoke(this, working);
    }
}
