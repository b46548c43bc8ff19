/*
 * Moves the uSky timeline forward each frame while the timelapse is on, and exposes it through
 * getTime and setTime. The static s holds the last instance that ran Awake.
 */
using UnityEngine;

namespace uSky {
	[RequireComponent(typeof(uSkyManager))]
	public class uSkyTimeManager : MonoBehaviour
	{
		public static uSkyTimeManager s;
		
		[HideInInspector]
		public uSkyManager m_uSM;
		
		
		public bool PlayTimelapse = true;
		
		public float PlaySpeed = 0.1f;
		public float nightTimeCoef = 2.0f;
		
		
		/// <summary>
		/// The first access looks up uSkyManager, then reuses the cached reference.
		/// </summary>
		uSkyManager uSM{
			get{
				if(m_uSM == null){
					m_uSM = this.gameObject.GetComponent<uSkyManager> ();
					if(m_uSM == null){
						Debug.Log("Can't not find uSkyManager");
					}
				}
				return m_uSM;
			}
		}
		
		public void setTime (float newTime) {
			uSM.Timeline = newTime;
		}
		
		public float getTime () {
			return uSM.Timeline;
		}
		
		
		void Awake(){
			s = this;
		}
		
		// Use this for initialization
		void Start () {
			if(PlayTimelapse){
				uSM.SkyUpdate = true;
			}
		}
		
		
		// Update is called once per frame
		void Update () {
			//auto timeline
			if(PlayTimelapse){
				// Outside 4 to 19 the step is multiplied by nightTimeCoef, so the defaults give
				// 0.2 per second instead of 0.1.
				if(uSM.Timeline > 19 || uSM.Timeline < 4){
					uSM.Timeline += Time.deltaTime * PlaySpeed * nightTimeCoef;
				}
				else{
					uSM.Timeline += Time.deltaTime * PlaySpeed;
				}
			}
		}
		
	}//uSkyTimeManager
}
