/*
 * Wraps an OnlineSaveData as a JSON-serializable record that holds the save's compressed string,
 * and rebuilds save data from that JSON or from its UTF-8 bytes.
 */
using System.Text;
using Saves;
using UnityEngine;

namespace Cloud
{
	[System.Serializable]
	public class CloudSaveRecord
	{
		public string Save;

		public CloudSaveRecord(OnlineSaveData saveData)
		{
			Save = saveData.Compress();
		}

		public byte[] ToBytes()
		{
			var plainText = ToJson();
			return Encoding.UTF8.GetBytes(plainText);
		}

		public string ToJson()
		{
			return JsonUtility.ToJson(this);
		}

		public static OnlineSaveData FromJson(string json)
		{
			var compressedData = JsonUtility.FromJson<CloudSaveRecord>(json).Save;
			return OnlineSaveData.Decompress(compressedData);
		}

		public static OnlineSaveData FromBytes(byte[] value)
		{
			// The bytes are decoded as UTF-8, mirroring ToBytes, and then follow the same path as
			// FromJson.
			var plainText = Encoding.UTF8.GetString(value);
			var compressedData = JsonUtility.FromJson<CloudSaveRecord>(plainText).Save;
			return OnlineSaveData.Decompress(compressedData);
		}
	}
}
