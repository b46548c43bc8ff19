/*
 * Plays a video from the streaming assets folder when the object starts.
 */
using UnityEngine;
using System.IO;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer))]
public class VideoStream : MonoBehaviour {
	private VideoPlayer vidPlayer;
	public string filename = "air-wars-2.mp4";
	void Start () {
		vidPlayer = GetComponent<VideoPlayer>();
		string videoPath = string.Empty;
		if(string.IsNullOrEmpty(videoPath)){
			// The URL is filename joined to Application.streamingAssetsPath; playback starts right
			// after it is set.
			videoPath = Path.Combine(Application.streamingAssetsPath,filename);
		}
		vidPlayer.url = videoPath;
		vidPlayer.Play();
	}
}
