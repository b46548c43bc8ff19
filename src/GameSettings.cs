using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GameSettings", menuName = "GameSettings", order = 1)]
public class GameSettings : ScriptableObject {

	//PHP
	public string host = "https://studio.example";
	public string[] allowedDomains = new string[]{"studio.example"};
	public string phpFolder = "php";

	//TEXT
	public string title;

	#region Photon
	[Header("Photon")]
	public string gameVersion;
	public string displayVersion;
	#endregion

	[Header("Maps")]
	public List<string> mapNames;

	#region Players - PlayerEntities
	[Header("PlayerEntities")]
	public GameObject[] carPrefabs;
	public int[] reqLevelCars = new int[1]; //as appears in limited Shop3D; so e.g. 1 man tank car corresponds to level 2!; so sedan car will match level loops without adjusting (since 0 based!)
	public int[] reqRankCars = new int[1];
	public int[] carLevelOrder = new int[1]{1}; //order for ai cars 2-10//just uses rank atm
	#endregion

	#region CTF
	/* CTF */
	[Header("CTF")]
	public float eventCamDist = 200f;
	public float dmgInfoTxtScale = .4f;
	/* backend */
	public float earnXPcoef = 1f;
	#endregion
}
