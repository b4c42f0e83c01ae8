/*
 * Translates a component or into a stream, reporting success as bool, and exposes the result text,
 * type names and translation infos.
 */
using System.IO;

using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPLogics;

namespace PocketCoder.VP.VPTranslation
{
	/// <summary>
	/// Interface for translators.
	/// </summary>
	public interface IVPTranslator
	{
		void Start();
		void Close();
		
		bool Translate(VPComponent comp);
		bool Translate(Stream output);
		
		string GetTranslation();
		string ConvertType(VPEvalType type);
		
		VPTranslationInfos GetInfos();
	}
}
