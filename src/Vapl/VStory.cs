/*
 * Maps a story's xml to objects with XmlSerializer: a story root holding resources and sheets,
 * each sheet a list of text and selector bands, and each choice naming the sheet it leads to. Text
 * bands carry their lines plus display attributes: images, voice, mode, effects, font size and
 * vibration flags.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Vapl {
	// シナリオ一本 (.ss): 素材、シート、バンド
	[XmlRoot("story")]
	public class VStory {
		[XmlElement("resource")]
		public List<Resource> ResourceList;
		/// <summary>
		/// Not read from xml; Parse fills it.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, Resource> Resources = new Dictionary<string, Resource>();
		[XmlElement("sheet")]
		public List<Sheet> Sheets;

		public static VStory Parse(byte[] data) {
			// Xml that does not match the classes throws here; LoadCurrentStory catches this as
			// error 4002.
			VStory story = (VStory)new XmlSerializer(typeof(VStory)).Deserialize(new MemoryStream(data));
			if (story.ResourceList!=null) {
				// Indexes resources by name for lookup; a repeated name keeps the later one.
				foreach (Resource resource in story.ResourceList) story.Resources[resource.Name] = resource;
			}
			return story;
		}

		public class Resource {
			[XmlAttribute("name")]
			public string Name;
			[XmlText]
			public byte[] Data;
			// 拡張子 (ドットなし)
			public string Ext {
				// E.g. voice01.wav gives wav.
				get {return Path.GetExtension(Name).TrimStart('.');}
			}
		}

		public class Sheet {
			[XmlAttribute("id")]
			public int Id;
			/// <summary>
			/// Both element names fill one list, so texts and selectors keep their xml order.
			/// </summary>
			[XmlElement("text", typeof(Text)), XmlElement("selector", typeof(Selector))]
			public List<Band> Bands;
		}

		public class Band {
		}

		public class Text : Band {
			public enum ModeType {Normal, FullScreen}
			public enum EffectType {None, In, Out}
			public enum Size {Normal, Big}

			[XmlElement("line")]
			public string[] Lines;
			/// <summary>
			/// Attributes that are left out keep their defaults: null strings, None or Normal enums
			/// and false flags. Enum attributes use the member names, e.g. In.
			/// </summary>
			[XmlAttribute("backImg")]
			public string BackImg;
			[XmlAttribute("charImgLeft")]
			public string CharImgLeft;
			[XmlAttribute("charImgRight")]
			public string CharImgRight;
			[XmlAttribute("accessoryImg1")]
			public string AccessoryImg1;
			[XmlAttribute("accessoryImg2")]
			public string AccessoryImg2;
			[XmlAttribute("voice")]
			public string Voice;
			[XmlAttribute("mode")]
			public ModeType Mode;
			[XmlAttribute("blind")]
			public EffectType Blind;
			[XmlAttribute("scroll")]
			public EffectType Scroll;
			[XmlAttribute("fontSize")]
			public Size FontSize;
			[XmlAttribute("isFlash")]
			public bool IsFlash;
			[XmlAttribute("isCharacterVibrating")]
			public bool IsCharacterVibrating;
			[XmlAttribute("isTextVibrating")]
			public bool IsTextVibrating;
			[XmlAttribute("isDeviceVibrating")]
			public bool IsDeviceVibrating;
		}

		public class Selector : Band {
			[XmlElement("choice")]
			public List<Choice> Choices;
		}

		public class Choice {
			[XmlText]
			public string Text;
			[XmlAttribute("sheet")]
			public int Sheet;
		}
	}
}
