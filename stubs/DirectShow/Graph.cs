/*
 * Part of the DirectShow stand-in: the filter graph manager (adding filters, opening a file
 * source, run and stop, graph events, seeking through the source) and the capture graph builder
 * (finding an interface on a filter or its pins, connecting source -> filter -> renderer, adding
 * the AVI multiplexer and file writer for an output file).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using static DirectShow.Api;

namespace DirectShow
{
    internal sealed unsafe class FilterGraph : ComObject, IGraphBuilder.Impl, IMediaControl.Impl, IMediaEventEx.Impl, IMediaSeeking.Impl
    {
        readonly List<Filter> filters = new List<Filter>();
        readonly Queue<int> events = new Queue<int>();
        readonly ManualResetEvent completed = new ManualResetEvent(false);
        IntPtr notifyWindow, notifyData;
        int notifyMessage;
        bool running;

        public int AddFilter(IBaseFilter* pFilter, string pName)
        {
            var filter = (Filter)Of(pFilter);
            lock (filters)
                filters.Add(filter);
            filter.Graph = this;
            return S_OK;
        }

        public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, IBaseFilter** ppFilter)
        {
            *ppFilter = null;
            FileSource source;
            try
            {
                source = new FileSource(lpcwstrFileName);
            }
            catch (IOException)
            {
                return VFW_E_NOT_FOUND;
            }
            catch (UnauthorizedAccessException)
            {
                return VFW_E_NOT_FOUND;
            }
            catch (InvalidDataException)
            {
                return VFW_E_INVALID_FILE_FORMAT;
            }
            IBaseFilter* filter = source.Interface<IBaseFilter>();
            AddFilter(filter, lpcwstrFilterName);
            *ppFilter = filter;
            return S_OK;
        }

        Filter[] Filters()
        {
            lock (filters)
                return filters.ToArray();
        }

        /// <summary>
        /// Starts the renderers and other filters first, then the sources.
        /// </summary>
        public int Run()
        {
            if (running)
                return S_OK;
            running = true;
            completed.Reset();
            foreach (var filter in Filters().OrderBy(x => x is SourceFilter))
                filter.Run();
            return S_OK;
        }

        public int Stop()
        {
            foreach (var filter in Filters().OrderBy(x => !(x is SourceFilter)))
                filter.Stop();
            running = false;
            return S_OK;
        }

        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            notifyWindow = hwnd;
            notifyMessage = lMsg;
            notifyData = lInstanceData;
            return S_OK;
        }

        public int GetEvent(int* lEventCode, IntPtr* lParam1, IntPtr* lParam2, int msTimeout)
        {
            lock (events)
            {
                if (events.Count == 0)
                    return E_ABORT;
                *lEventCode = events.Dequeue();
            }
            *lParam1 = IntPtr.Zero;
            *lParam2 = IntPtr.Zero;
            return S_OK;
        }

        public int FreeEventParams(int lEventCode, IntPtr lParam1, IntPtr lParam2)
        {
            return S_OK;
        }

        public int WaitForCompletion(int msTimeout, int* pEvCode)
        {
            bool done = completed.WaitOne(msTimeout);
            *pEvCode = done ? EC_COMPLETE : 0;
            return done ? S_OK : E_ABORT;
        }

        /// <summary>
        /// Raises a graph event: queued for the notify window, which is told by a posted message
        /// (on Windows; elsewhere the queue is only read by polling GetEvent).
        /// </summary>
        public void Notify(int code)
        {
            if (code == EC_COMPLETE)
                completed.Set();
            if (notifyWindow == IntPtr.Zero)
                return;
            lock (events)
                events.Enqueue(code);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                PostMessage(notifyWindow, notifyMessage, IntPtr.Zero, notifyData);
        }

        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        IMediaSeeking.Impl Seeker()
        {
            return Filters().OfType<IMediaSeeking.Impl>().FirstOrDefault();
        }

        public int GetDuration(long* pDuration)
        {
            var seeker = Seeker();
            return seeker == null ? E_NOTIMPL : seeker.GetDuration(pDuration);
        }

        public int SetPositions(long* pCurrent, int dwCurrentFlags, long* pStop, int dwStopFlags)
        {
            var seeker = Seeker();
            return seeker == null ? E_NOTIMPL : seeker.SetPositions(pCurrent, dwCurrentFlags, pStop, dwStopFlags);
        }
    }

    internal sealed unsafe class CaptureGraphBuilder : ComObject, ICaptureGraphBuilder2.Impl
    {
        FilterGraph graph;

        public int SetFiltergraph(IGraphBuilder* pfg)
        {
            graph = (FilterGraph)Of(pfg);
            return S_OK;
        }

        static bool Matches(Pin pin, Guid category, Guid type)
        {
            return pin.Direction == _PinDirection.PINDIR_OUTPUT
                && (category == Guid.Empty || pin.Category == category)
                && (type == Guid.Empty || pin.MajorType == type);
        }

        /// <summary>
        /// Looks on the filter, then on its output pins of the category and media type.
        /// </summary>
        public int FindInterface(Guid pCategory, Guid pType, IBaseFilter* pf, Guid riid, void** ppint)
        {
            var filter = (Filter)Of(pf);
            if (filter.QueryInterface(riid, ppint) == S_OK)
                return S_OK;
            foreach (var pin in filter.Pins)
                if (Matches(pin, pCategory, pType) && pin.QueryInterface(riid, ppint) == S_OK)
                    return S_OK;
            return E_NOINTERFACE;
        }

        /// <summary>
        /// Connects the source's free output pin of the category and type to the next filter's
        /// first free input pin, and so on to the renderer. There are no converters: each filter
        /// must take the format it is offered.
        /// </summary>
        public int RenderStream(Guid pCategory, Guid pType, IBaseFilter* pSource, IBaseFilter* pfCompressor, IBaseFilter* pfRenderer)
        {
            var from = ((Filter)Of(pSource)).Pins.FirstOrDefault(x => Matches(x, pCategory, pType) && x.Connected == null);
            if (from == null)
                return VFW_E_NOT_FOUND;
            foreach (var next in new[] { (IntPtr)pfCompressor, (IntPtr)pfRenderer })
            {
                if (next == IntPtr.Zero)
                    continue;
                var filter = (Filter)Of((void*)next);
                var to = filter.Pins.FirstOrDefault(x => x.Direction == _PinDirection.PINDIR_INPUT && x.Connected == null);
                var format = from.Owner.OutputFormat(from);
                if (to == null || format == null || !filter.Accepts(to, format))
                    return VFW_E_CANNOT_CONNECT;
                from.Connected = to;
                to.Connected = from;
                from.Format = to.Format = format;
                from = filter.Pins.FirstOrDefault(x => x.Direction == _PinDirection.PINDIR_OUTPUT && x.Connected == null);
                if (from == null)
                    break;
            }
            return S_OK;
        }

        /// <summary>
        /// Adds the AVI multiplexer, which also writes the file (AviMux.cs), to the graph and hands
        /// it out; there is no separate file writer to hand out as the sink.
        /// </summary>
        public int SetOutputFileName(Guid pType, string lpstrFile, IBaseFilter** ppf, void** ppSink)
        {
            *ppf = null;
            if (pType != MEDIASUBTYPE_Avi)
                return E_NOTIMPL;
            IBaseFilter* mux = new AviMux(lpstrFile).Interface<IBaseFilter>();
            graph.AddFilter(mux, "AVI Mux");
            *ppf = mux;
            if (ppSink != null)
                *ppSink = null;
            return S_OK;
        }
    }
}
