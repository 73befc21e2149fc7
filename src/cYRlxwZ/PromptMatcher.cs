/*
 * Decides whether received text ends in one of a fixed set of prompts followed only by CR, LF or
 * characters the Decoder accepts. Create returns null for a null or empty list, so callers
 * must handle a missing matcher.
 */
using System;

namespace cYRlxwZ
{
	// Search prompt
	internal class PromptMatcher
	{

		private readonly string[] _prompts;

		public static PromptMatcher Create(string[] prompts)
		{
			if (prompts != null && prompts.Length > 0)
			{
				return new PromptMatcher(prompts);
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// State-machine character analyzer.
		/// </summary>
		private readonly Rebex.TerminalEmulation.Decoder _escapeSequenceDetector = new Rebex.TerminalEmulation.Decoder();


		private PromptMatcher(string[] prompts)
		{
			// The array is copied, so later changes to the caller's array don't alter matching.
			_prompts = new string[prompts.Length];
			for (int i = 0; i < _prompts.Length; i++)
			{
				_prompts[i] = prompts[i];
			}
		}


		// Determines whether text ends with prompt.
		public bool EndsWithPrompt(string text)
		{
			for (int i = 0; i < _prompts.Length; i++)
			{
				string prompt = _prompts[i];
				int pos = text.LastIndexOf(prompt);
				if (pos >= 0)
				{
					// Only the last occurrence of each prompt is tested, and the detector is reset
					// so no state carries over between candidates.
					_escapeSequenceDetector.Reset();
					bool onlyTrailing = true;
					for (int j = pos + prompt.Length; j < text.Length; j++)
					{
						if (text[j] != '\r' && text[j] != '\n' && !_escapeSequenceDetector.Eat(text[j]))
						{
							onlyTrailing = false;
							break;
						}
					}
					if (onlyTrailing)
						return true;
				}
			}
			return false;
		}
	}

}
