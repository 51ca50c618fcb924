// Stand-in for the POpusCodec Opus wrapper (POpusCodec.OpusEncoder/OpusDecoder and POpusCodec.Enums):
// a replacement written from the game's calls that hands the coding on to Concentus.
using System;
using Concentus;
using Concentus.Enums;
using POpusCodec.Enums;

namespace POpusCodec.Enums
{
	public enum SamplingRate { Sampling12000 = 12000 }

	public enum Channels { Mono = 1 }

	public enum OpusApplicationType { Voip = OpusApplication.OPUS_APPLICATION_VOIP }

	// A frame's length in milliseconds.
	public enum Delay { Delay60ms = 60 }
}

namespace POpusCodec
{
	public class OpusEncoder
	{
		IOpusEncoder FEncoder;
		int FChannels;
		byte[] FPacket = new byte[4000];

		public OpusEncoder(SamplingRate inputSamplingRateHz, Channels numChannels, int bitrate, OpusApplicationType applicationType, Delay encoderDelay)
		{
			FChannels = (int)numChannels;
			FEncoder = OpusCodecFactory.CreateEncoder((int)inputSamplingRateHz, FChannels, (OpusApplication)applicationType);
			FEncoder.Bitrate = bitrate;
			FrameSizePerChannel = (int)inputSamplingRateHz * (int)encoderDelay / 1000;
		}

		// Samples per channel in one frame.
		public int FrameSizePerChannel { get; private set; }

		// One frame of samples in, one packet out (at offset 0 of a buffer the encoder reuses).
		public ArraySegment<byte> Encode(float[] pcmSamples)
		{
			int len = FEncoder.Encode(pcmSamples, pcmSamples.Length / FChannels, FPacket, FPacket.Length);
			return new ArraySegment<byte>(FPacket, 0, len);
		}
	}

	public class OpusDecoder
	{
		IOpusDecoder FDecoder;
		int FChannels;
		float[] FPcm;

		public OpusDecoder(SamplingRate outputSamplingRateHz, Channels numChannels)
		{
			FChannels = (int)numChannels;
			FDecoder = OpusCodecFactory.CreateDecoder((int)outputSamplingRateHz, FChannels);
			// Room for the longest Opus packet, 120 ms.
			FPcm = new float[(int)outputSamplingRateHz * 120 / 1000 * FChannels];
		}

		public float[] DecodePacketFloat(byte[] packetData)
		{
			int samples = FDecoder.Decode(packetData, FPcm, FPcm.Length / FChannels, false);
			float[] pcm = new float[samples * FChannels];
			Array.Copy(FPcm, pcm, pcm.Length);
			return pcm;
		}
	}
}
