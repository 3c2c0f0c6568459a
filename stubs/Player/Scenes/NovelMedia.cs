// Stand-ins for the novel scene's picture parts: the image size tables (FgImageDataManager) and
// the falling petal effect that [leafinit] copies and [leafuninit] fades out.
using MyApplication;
using UnityEngine;

namespace Player
{
	public static class NovelMedia
	{
		public static void Build()
		{
			Player.Build.Obj("FgImageDataManager").AddComponent<FgImageDataManager>().csv_files = new[] { Player.Build.Table("data/fgimage_size_info"), Player.Build.Table("data/bgimage_size_info") };
			var petal = Player.Build.Obj("PetalEffect", null, typeof(CanvasGroup), typeof(EffectAlpha));
			Player.Build.Obj("Petal", petal.transform, typeof(ParticleSystem));
		}
	}
}
