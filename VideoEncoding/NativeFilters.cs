using System;
using DirectShow;
using static DirectShow.Api;

namespace VideoEncoding
{
    /// <summary>
    /// The encoder's push source filter, which hands the bitmaps to the graph: its streaming
    /// thread has the encoder fill each sample with the next frame until the encoder has none.
    /// The encoder's callback is bound to it, so it passes no tag.
    /// </summary>
    internal sealed unsafe class CPushSourceBitmap : CSource
    {
        readonly VideoEncoder.QueryFrameDelegate queryFrame;

        public CPushSourceBitmap(_AMMediaType* mediaType, VideoEncoder.QueryFrameDelegate queryFrame)
            : base(mediaType)
        {
            this.queryFrame = queryFrame;
        }

        protected override int FillBuffer(IMediaSample* pSample)
        {
            byte* data;
            pSample->GetPointer(&data);
            int size = pSample->GetSize();
            return queryFrame(IntPtr.Zero, (IntPtr)data, size) ? pSample->SetActualDataLength(size) : S_FALSE;
        }
    }

    /// <summary>
    /// The encoder's audio source filter: has the encoder fill each sample with the next block,
    /// setting its length, until the encoder has none.
    /// </summary>
    internal sealed unsafe class AudioSourceFilter : CSource
    {
        readonly VideoEncoder.FillAudioBufferThunkDelegate fillAudioBuffer;

        public AudioSourceFilter(_AMMediaType* mediaType, VideoEncoder.FillAudioBufferThunkDelegate fillAudioBuffer)
            : base(mediaType)
        {
            this.fillAudioBuffer = fillAudioBuffer;
        }

        protected override int FillBuffer(IMediaSample* pSample)
        {
            byte* data;
            pSample->GetPointer(&data);
            int numBytes = pSample->GetSize();
            return fillAudioBuffer(IntPtr.Zero, (IntPtr)data, &numBytes) ? pSample->SetActualDataLength(numBytes) : S_FALSE;
        }
    }
}
