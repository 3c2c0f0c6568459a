// The Player's screen, as text: the active scene, every visible text with its object's name, the
// selected item, slider values and chosen tabs, the music, voices and sounds playing, the images
// shown with their sprites, a playing effect or movie, and a quake.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Player
{
	public static class ScreenReader
	{
		public static List<string> Read()
		{
			var lines = new List<string> { "scene: " + Engine.ActiveScene };
			foreach (var go in Engine.Hierarchy())
			{
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.GetComponents<Component>())
				{
					string line = Describe(c);
					if (line != null) lines.Add(line);
				}
			}
			var es = EventSystem.current;
			if (es != null && es.currentSelectedGameObject != null) lines.Add("selected: " + es.currentSelectedGameObject.name);
			var quake = Object.FindObjectOfType<QuakeControlManager>();
			if (quake != null && typeof(QuakeControlManager).GetField("targets_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(quake) != null) lines.Add("quake");
			lines.AddRange(Sounds());
			return lines;
		}

		static string Describe(Component c)
		{
			var tmp = c as TMP_Text;
			if (tmp != null && tmp.enabled && Alpha(tmp) > 0)
			{
				string shown = VisibleText(tmp);
				return shown.Trim() == "" ? null : "text " + c.name + ": " + shown.Replace("\n", " / ");
			}
			var text = c as Text;
			if (text != null && text.enabled && Alpha(text) > 0 && text.text.Trim() != "")
				return "text " + c.name + ": " + StripTags(text.text).Replace("\n", " / ");
			var image = c as Image;
			if (image != null && image.enabled && image.overrideSprite != null && Alpha(image) > 0)
				return "image " + c.name + ": " + image.overrideSprite.name;
			var slider = c as Slider;
			if (slider != null) return "slider " + c.name + ": " + slider.value.ToString("0.0#", System.Globalization.CultureInfo.InvariantCulture);
			var tab = c as MenuItemTab;
			var item = tab != null ? tab.GetItem((int)tab.GetValue()) : null;
			var label = item != null ? item.GetComponentInChildren<TMP_Text>() : null;
			if (label != null) return "tab " + c.name + ": " + label.text;
			var particles = c as ParticleSystem;
			if (particles != null && (bool)typeof(ParticleSystem).GetField("m_playing", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(particles))
				return "effect: " + c.transform.parent.name;
			var video = c as VideoPlayer;
			if (video != null && video.isPlaying)
				return "movie: " + System.IO.Path.GetFileName(video.url);
			return null;
		}

		/// <summary>The graphic's alpha through its cross-fade and every CanvasGroup above it.</summary>
		static float Alpha(Graphic g)
		{
			float a = g.color.a * g.crossFadeColor.a;
			for (var t = g.transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled) a *= group.alpha;
			}
			return a;
		}

		/// <summary>The characters laid out with a visible alpha (a typed-out text shows what is
		/// typed so far).</summary>
		static string VisibleText(TMP_Text tmp)
		{
			var info = tmp.textInfo;
			if (info == null || info.characterCount == 0) return StripTags(tmp.text);
			var colors = info.meshInfo[0].colors32;
			var sb = new StringBuilder();
			for (int i = 0; i < info.characterCount; i++)
			{
				var ci = info.characterInfo[i];
				if (!ci.isVisible || colors == null || colors[ci.vertexIndex].a > 0) sb.Append(ci.character);
			}
			return sb.ToString().TrimEnd();
		}

		static string StripTags(string s) { return Regex.Replace(s ?? "", "<[^>]*>", ""); }

		/// <summary>What SoundManager plays, by kind.</summary>
		static IEnumerable<string> Sounds()
		{
			var sm = Object.FindObjectOfType<MyApplication.SoundManager>();
			if (sm == null) yield break;
			var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			var t = typeof(MyApplication.SoundManager);
			var bgm = (AudioSource[])t.GetField("BGMsource", flags).GetValue(sm);
			var voice = (AudioSource[])t.GetField("VoiceSources", flags).GetValue(sm);
			foreach (var s in sm.GetComponents<AudioSource>())
			{
				if (!s.isPlaying || s.clip == null) continue;
				string kind = bgm.Contains(s) ? "bgm" : voice.Contains(s) ? "voice" : "se";
				yield return kind + ": " + s.clip.name;
			}
		}
	}
}
