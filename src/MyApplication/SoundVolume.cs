/*
 * Holds the mute flag and the BGM, voice and SE levels, each 1 by default, that SoundManager
 * applies to its sources, and passes all four, in a fixed order, to a BinarySerializer.
 */
using UnityEngine;

namespace MyApplication
{
    [System.Serializable]
	public class SoundVolume
	{
        public bool
            Mute;
        public float
            BGM = 1f,
            Voice = 1f,
            SE = 1f;

		public SoundVolume(){}

		public void Init()
		{
			this.BGM = 1f;
			this.Voice = 1f;
			this.SE = 1f;
			this.Mute = false;
		}

		//データをバイナリにシリアライズ
		public void Serialize(BinarySerializer binary_serializer)
		{
			binary_serializer.Serialize(ref BGM);
			binary_serializer.Serialize(ref Voice);
			binary_serializer.Serialize(ref SE);
			binary_serializer.Serialize(ref Mute);
		}
	}

}
