/*
 * Runs per-language callbacks whenever the language changes, so UI can reapply localized content.
 * Every setter a factory builds joins a static list when it is constructed and stays there until
 * Release. The static OnLanguageChanged, subscribed in Init, updates the shared language and
 * notifies each setter in the list. Constructing a setter runs nothing, so Handle runs its
 * callbacks immediately for the current language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static FrameworkNs.Framework;
using FrameworkNs.LocalizationNs;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs.FrameworkExNs
{
	public class I18nTextSetter
	{
		private static readonly List<I18nTextSetter> setters = new List<I18nTextSetter>();

		private Dictionary<DefineLanguage, Action> handleDict;
		private Action<DefineLanguage> anyHandle;

		internal static void Init()
		{
			I18nMgr.OnLanguageChanged -= OnLanguageChanged;
			I18nMgr.OnLanguageChanged += OnLanguageChanged;
			defineLanguage             = I18nMgr.CurrentLanguage.ToDefineLanguage();
		}
		private static DefineLanguage defineLanguage = DefineLanguage.ENG;
		private static void OnLanguageChanged(Language language)
		{
			defineLanguage = language.ToDefineLanguage();

			// Iterating over a copy lets callbacks create or release setters without changing the
			// list being enumerated.
			setters.ToList().ForEach(setter => { setter.OnLanguageChanged(); });

		}

		internal static void Dispose()
		{
			I18nMgr.OnLanguageChanged -= OnLanguageChanged;
		}

		/// <summary>
		/// The language-agnostic handler runs first. Then one dictionary handler runs, chosen in
		/// this order: the exact language, else English, else the first entry enumerated. Each call
		/// is wrapped so that an exception is logged and the other setters are still notified.
		/// </summary>
		private void OnLanguageChanged()
		{
			if (anyHandle != null)
			{
				try
				{
					anyHandle(defineLanguage);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			if (handleDict == null)
			{
				return;
			}

			if (handleDict.TryGetValue(defineLanguage, out var currentHandle))
			{
				try
				{
					currentHandle?.Invoke();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}

				return;
			}

			// For example, with ES(english, simplified) and the current language TC, there is no
			// TC handler, so the English handler runs.
			if (defineLanguage != DefineLanguage.ENG && handleDict.TryGetValue(DefineLanguage.ENG, out currentHandle))
			{
				try
				{
					currentHandle?.Invoke();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}

				return;
			}

			if (handleDict.Count > 0)
			{
				try
				{
					handleDict.Values.First()();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Registration happens here, so a setter stays in the static list and keeps receiving
		/// callbacks until it is Released.
		/// </summary>
		private I18nTextSetter()
		{
			setters.Add(this);
		}

		public void Handle()
		{
			OnLanguageChanged();
		}

		public void Release()
		{
			setters.Remove(this);
		}

		public static I18nTextSetter Any(Action anyHandle)
		{
			// Wraps the parameterless action so both Any overloads share the
			// Action<DefineLanguage> field; each factory sets either anyHandle or handleDict,
			// never both.
			var setter = new I18nTextSetter
			{
				anyHandle = _ => { anyHandle(); }
			};

			return setter;
		}

		public static I18nTextSetter Any(Action<DefineLanguage> anyHandle)
		{
			var setter = new I18nTextSetter
			{
				anyHandle = anyHandle
			};

			return setter;
		}

		public static I18nTextSetter Default(Action english)
		{
			var setter = new I18nTextSetter
			{
				handleDict = new Dictionary<DefineLanguage, Action>(1) { { DefineLanguage.ENG, english } }
			};

			return setter;
		}

		public static I18nTextSetter ES(Action english, Action simplifiedChinese)
		{
			var setter = new I18nTextSetter
			{
				handleDict = new Dictionary<DefineLanguage, Action>(2) { { DefineLanguage.ENG, english }, { DefineLanguage.SC, simplifiedChinese } }
			};

			return setter;
		}

		public static I18nTextSetter EST(Action english, Action simplifiedChinese)
		{
			var setter = new I18nTextSetter
			{
				handleDict = new Dictionary<DefineLanguage, Action>(3)
				{
					{ DefineLanguage.ENG, english }, { DefineLanguage.SC, simplifiedChinese }, { DefineLanguage.TC, simplifiedChinese }
				}
			};

			return setter;
		}

		public static I18nTextSetter EST(Action english, Action simplifiedChinese, Action traditionalChinese)
		{
			var setter = new I18nTextSetter
			{
				handleDict = new Dictionary<DefineLanguage, Action>(3) { { DefineLanguage.ENG, english }, { DefineLanguage.SC, simplifiedChinese }, { DefineLanguage.TC, traditionalChinese } }
			};

			return setter;
		}

		public static I18nTextSetter Custom(IEnumerable<KeyValuePair<DefineLanguage, Action>> enumerator)
		{
			var setter = new I18nTextSetter
			{
				handleDict = new Dictionary<DefineLanguage, Action>(enumerator)
			};

			return setter;
		}

	}
}
