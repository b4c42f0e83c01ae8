/*
 * Serializes a DataPackage into one string: the opcode as one character, then each parameter
 * prefixed by its length and a dot, then the data.
 */
using System;

namespace PocketCoder.ExeCom
{
	
	internal class PythonEncoder: Encoder	
	{
		public string encode(DataPackage data)
		{
			//Byte codierung mit cast von char
			string message = "";
			message = (char)data.OPCODE + "";
				if(data.Parameter != null)
					for(int i = 0; i < data.Parameter.Length; i++){	
						// For example, parameter "ab" becomes "2.ab".
						message += data.Parameter[i].Length + "." + data.Parameter[i];
					}
		
			return message + data.Daten;
		}
	}
}
