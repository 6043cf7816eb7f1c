/*
 * Builds a hyphenated code from a product name, a mail address and a 12-digit hex id, and
 * separately protects byte buffers for the current user with DPAPI, falling back to an in-place
 * XOR. On the string path the id is parsed and its bits are scrambled into base-32 letters. Up to
 * seven letters are kept from each text, and the three results are interleaved before hyphens are
 * inserted.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;

namespace Solveto
{
	// Scrambler utilitiy
	internal class Scrambler
	{
		/// <summary>
		/// Indexes 0–25 hold A–Z and 26–31 hold the digits 2–7, so every 5-bit value has a
		/// character.
		/// </summary>
		private static char[] _charmap = new char[]{ 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 
			'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', '2', '3', '4', '5', '6', '7' };
		private const int HyphenEvery = 6;
		private readonly static byte[] entropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		internal static string Scramble(string prod, string mail, string macid)
		{
			// Null is returned, rather than an exception, for a mail without '@', an id that is
			// not 12 characters, or any exception while parsing or scrambling.
			if (mail.IndexOf('@') < 0)
				return null;
			if (macid.Length != 12)
				return null;
			try
			{
				var ul = ulong.Parse(macid, System.Globalization.NumberStyles.HexNumber);
				return Scramble(prod, mail, ul);
			}
			catch
			{
				return null;
			}
		}

		private static string Scramble(string prod, string mail, ulong ul)
		{
			var sp = Scramble(prod);
			var sm = Scramble(mail);
			var su = Scramble(ul);
			int lu = su.Length;
			int lp = sp.Length;
			int lm = sm.Length;
			var sb = new StringBuilder();
			// Characters are taken in turns (id, then product, then mail) until all three run out.
			// For example, "AB", "CDE" and "F" give "ACFBDE".
			for (int i = 0; i < lu || i < lp || i < lm; i++)
			{
				if (i < lu)
					sb.Append(su[i]);
				if (i < lp)
					sb.Append(sp[i]);
				if (i < lm)
					sb.Append(sm[i]);
			}
			lu = sb.Length;
			// Each insert lengthens the text, so lu grows with it and i skips the hyphen plus six
			// characters. Fourteen characters become ABCDEF-GHIJKL-MN, and twelve become
			// ABCDEF-GHIJKL with no trailing hyphen.
			for (int i = HyphenEvery; i < lu; ++i, ++lu, i+=HyphenEvery)
			{
				sb.Insert(i, '-');
			}
			return sb.ToString();
		}

		private static string Scramble(string s)
		{
			s = s.ToUpper();
			int l = s.Length;
			var sb = new StringBuilder();
			for (int i = 0; i < l; ++i)
			{
				char c = s[i];
				if (char.IsUpper(c))
				{
					int j = c - 'A';
					sb.Append(_charmap[j]);
					if (sb.Length == 7)
						break;
				}
			}
			return sb.ToString();
		}

		private static string Scramble(ulong ul)
		{
			ul = ScrambleBits(ul);
			var sb = new StringBuilder();
			// Base-32 digits are emitted least significant first. Zero yields an empty string, and
			// a 48-bit id yields at most ten characters.
			while (ul != 0)
			{
				var i = (int) (ul & 0x1f);
				Logging.Assert(i >= 0 & i < _charmap.Length, @"i={0}", i);
				ul >>= 5;
				sb.Append(_charmap[i]);
			}
			return sb.ToString();
		}

		private static ulong ScrambleBits(ulong ul)
		{
			ulong fLo = ul & 0x5555555555555555;
			ulong fHi = 0;
			// Reverses the even-position bits of the input, from bit 0 up to its highest set even
			// bit, then XORs the result back into the input. For example, 4 (binary 100) gives fHi
			// 1 and the method returns 5.
			for (ulong u = fLo; u != 0; u >>= 1)
			{
				fHi <<= 1;
				fHi |= (u & 1);
			}
			ulong fOut = fHi ^ ul;
			return fOut;
		}

		#region ScrambleByUser

		internal static byte[] ScrambleByUser(byte[] buffer)
		{
			return ScrambleCore(false, buffer);
		}

		internal static byte[] UnscrambleByUser(byte[] buffer)
		{
			return ScrambleCore(true, buffer);
		}

		private static byte[] ScrambleCore(bool fUnscramble, byte[] buffer)
		{
			// An empty buffer is rejected with ArgumentNullException, the same as a null one.
			if (buffer == null || buffer.Length == 0)
				throw new ArgumentNullException(@"buffer");
			OperatingSystem os = Environment.OSVersion;
			if (os == null)
			{
				Logging.Fail(@"OSVersion");
			}
			else if (os.Platform != PlatformID.Win32Windows)
			{
				// DPAPI with CurrentUser scope is used on every platform except Win9x. A
				// NotSupportedException drops through to the XOR below, while any other failure is
				// logged and rethrown.
				try
				{
					if (fUnscramble)
						return ProtectedData.Unprotect(buffer, entropy, DataProtectionScope.CurrentUser);
					return ProtectedData.Protect(buffer, entropy, DataProtectionScope.CurrentUser);
				}
				catch(NotSupportedException nse)
				{
					Logging.Fail(nse);
					// fall through
				}
				catch(Exception ex)
				{
					Logging.Fail(ex);
					throw;
				}
			}
			// Reached when OSVersion is null, on Win9x, or after a NotSupportedException. The
			// caller's own buffer is changed in place and returned, and since XOR with one
			// constant undoes itself, scrambling and unscrambling are the same operation here.
			ReversibleScrambleSimple(buffer);
			return buffer;
		}
		// http://en.wikipedia.org/wiki/XOR_cipher
		internal static void ReversibleScrambleSimple(byte[] buffer)
		{
			int l = buffer.Length;
			for (int i = 0; i < l; i++)
			{
				buffer[i] = (byte) (buffer[i] ^ (byte) 0xCC);
			}
		}

		#endregion

	}
}
