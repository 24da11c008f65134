/*
 * Exposes the global once-per-frame CompositionTarget.Rendering event through the weak event
 * manager base. It hooks Rendering when listening starts and unhooks it when listening stops. Each
 * frame is forwarded to listeners with a null sender, and the source argument is ignored because
 * there is only one global event.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MvvmLib;

namespace ICanAnimate2.View
{
    public class RenderingEventManager : WeakEventManagerBase<RenderingEventManager, object>
    {
        protected override void StartListeningTo(object source)
        {
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            DeliverEvent(null, e);
        }

        protected override void StopListeningTo(object source)
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }
    }
}
