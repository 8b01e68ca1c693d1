    /*
     * Runs one side-scrolling stage for a CharacterController that always moves toward negative x:
     * Awake loads the chosen stage prefab, and Start runs the whole round as a coroutine. Start
     * waits for a first touch, then polls touches every 0.03 s to set the jump and glide flags,
     * while FixedUpdate reads those flags to move the character and the camera. A trigger tagged
     * goal clears loopFlg, which ends the loop and starts the clear sequence. Falling too far
     * below the goal starts the game-over sequence. PlayerPrefs keys selectStage and clearStage
     * carry progress between scene loads.
     */
    using UnityEngine;
    using System.Collections;

    using System.Collections.Generic;
    using System;

    [System.Serializable]
    [RequireComponent(typeof(CharacterController))]
    public partial class CameraRelativeControl : MonoBehaviour {
    	public float speed = 5.0f;
    	public float jumpSpeed = 10.0f;
    	/// <summary>
    	/// Horizontal speed in the air is divided by this value, so values below 1 speed the
    	/// character up: speed 5 with 0.25 gives 20.
    	/// </summary>
    	public float inAirMultiplier = 0.25f; // Limiter for ability to change direction mid-air
    	public Vector2 rotationSpeed = new Vector2(50, 25); // Camera rotation speed on X (horizontal) and Y (vertical) axis
    	
    	public float gravity = 5;
    	private Transform thisTrs;
    	private CharacterController character;
    	private Vector3 velocity;
    	
    	public bool canJump=true;
    	
    	/// <summary>
    	/// Set on the first polled frame of a touch and cleared when no finger is down, so one
    	/// press counts as one ray cast.
    	/// </summary>
    	private bool oneTopFlg = false;
    	private Ray ray;
    	private RaycastHit hit;
    	private Vector3 touchPos;

    	private Transform cameraTrs;
    	private Transform particlesTrs,goalTrs;
    	private Transform seaTrs,bgLongTrs;
    	
    	/// <summary>
    	/// True while the stage is being played. FixedUpdate only moves the character while it is
    	/// set, and the goal trigger clears it.
    	/// </summary>
    	private bool loopFlg = false;
    	/// <summary>
    	/// Latches after one jump or glide per touch, so holding a finger down does not repeat the
    	/// action.
    	/// </summary>
    	private bool jumpTaped = false;
    	private bool gameoverFlg = false;
    	private bool guiTouched = false;

    	/// <summary>
    	/// Glide state: while set, FixedUpdate climbs, then holds height, instead of falling.
    	/// </summary>
    	private bool kakkuuFlg = false;
    	/// <summary>
    	/// Set once a glide's upward speed passes 15, which ends the climb phase of that glide.
    	/// </summary>
    	private bool kakkuuOutFlg = false;
    	
    	
    	private float jumpTime=0;
    	/// <summary>
    	/// Seconds of stun left after hitting a hazard. Gliding is blocked until it counts down to
    	/// zero.
    	/// </summary>
    	private float hukkiTime=0;
    	/// <summary>
    	/// X position at which the sea is moved 4500 further along; it drops by 4500 each time.
    	/// </summary>
    	private int seaKugiri=-4500;
    	
    	private GameObject bt_other,bt_next,bt_retry,bt_return;
    	private GameObject goal,mant;
    	private Material bg_nearM,bg_longM,bg_cloudM;
    	
    	private Camera GUIcamera;
    
    	private TextMesh tmLength;
    	
    	// Sounds
    	public AudioClip se_jump;
    	public AudioClip se_select;
    	public AudioClip se_foll;
    	public AudioClip se_goal;
    	public AudioClip se_start;
    	public AudioClip se_ready;
    	public AudioClip se_damage;
    	public AudioClip se_thunder;
    	public AudioClip se_wind;
	

    	public Vector3 cameraOffset;
    
    	public virtual void Awake(){
    		stageBurn();
    	}
    
    	// Use this for initialization
    	public virtual IEnumerator Start () {
			init();
			NendAdIcon.Instance.Hide();
			
			// Stored offset from player to camera, which FixedUpdate uses to keep following the
			// player.
			cameraOffset = -thisTrs.position + cameraTrs.position;
			int tmpLength=0;
			while(Input.touchCount==0){
				yield return new WaitForSeconds(0.03f);
			}
			Destroy(GameObject.Find("GameStartText"));
			loopFlg=true;
			while(!loopFlg)yield return new WaitForSeconds(0.1f);
			
			
			NendAdIcon.Instance.Hide();
			while(loopFlg){
				touchSetting();
				if(oneTopFlg && !guiTouched)StartCoroutine(rayHit());
				bgMove(bg_nearM,1f);
				bgMove(bg_longM,-0.5f);
				bgMove(bg_cloudM,0.3f);

				// A touch on the ground queues a jump, and a touch in the air starts a glide
				// unless stunned. Releasing cuts the glide's vertical speed to zero.
				if(character.isGrounded && Input.touchCount>0 && !jumpTaped){
					canJump=true;
					jumpTaped=true;
				}else if(!character.isGrounded && Input.touchCount>0 && !jumpTaped && hukkiTime<=0){
					kakkuuFlg=true;
					jumpTaped=true;
				}else if(Input.touchCount==0){
					if(kakkuuFlg)velocity.y=0;
					jumpTaped=false;
					kakkuuFlg=false;
					kakkuuOutFlg=false;
				}
				
				// Distance left to the goal along x. For example, player at -120 and goal at -500
				// gives 380. Once past the goal it is clamped to 0 and the glide ends.
				tmpLength = (int)(thisTrs.position.x - goalTrs.position.x);
				if(tmpLength<0){
					tmpLength=0;
					kakkuuFlg=false;
				}
				tmLength.text = "goal : " + tmpLength;
				
				checkGameOver();
				yield return new WaitForSeconds(0.03f);
			}
			mant.SetActive(false);
			animation.CrossFade("run",0.1f);
			NendAdIcon.Instance.Show();
			clearEffect();
			cameraTrs.parent=null;
			
			// Turns the character back toward identity rotation until its yaw is within 10 degrees
			// of 0, then applies gravity until it lands.
			while(thisTrs.localEulerAngles.y>0 && thisTrs.localEulerAngles.y<350.0){
				thisTrs.rotation=Quaternion.Lerp(thisTrs.rotation,Quaternion.identity,5 * Time.deltaTime);
				yield return new WaitForSeconds(0.02f);
			}
			while(!character.isGrounded){
				velocity.y += Physics.gravity.y * gravity * Time.deltaTime;
				character.Move(velocity * Time.deltaTime);
				yield return new WaitForSeconds(0.03f);
			}
			yield return new WaitForSeconds(2f);
			// Shows the result buttons, then keeps polling touches until rayHit sets guiTouched.
			nextStageSetting();
			
			
			
			while(!guiTouched){
				touchSetting();
				if(oneTopFlg)StartCoroutine(rayHit());
				yield return new WaitForSeconds(0.03f);
			}
		}
    
		// Looks up the scene objects that the rest of the script uses, then hides what it shows later.
		public virtual void init () {
			thisTrs = transform;
			character = GetComponent<CharacterController>();
			// All lookups are by scene object name or tag, so renaming an object in the scene
			// breaks this.
			cameraTrs = GameObject.Find("Main Camera").transform;
			GUIcamera = GameObject.Find("GUICamera").GetComponent<Camera>();
			tmLength = GameObject.Find("LengthText").GetComponent<TextMesh>();
			goalTrs = GameObject.FindWithTag("goal").transform;
			goal = GameObject.Find("GoalText");
			particlesTrs = GameObject.Find("Particle_goal").transform;
			mant = GameObject.Find("Mant");
			seaTrs = GameObject.Find("Sea").transform;
			bgLongTrs = GameObject.Find("Bg_long").transform;
			bg_nearM = GameObject.Find("Bg_near").GetComponent<Renderer>().material;
			bg_longM = bgLongTrs.GetComponent<Renderer>().material;
			bg_cloudM = GameObject.Find("Bg_cloud").GetComponent<Renderer>().material;
			bt_other = GameObject.Find("Bt_other");
			bt_next = GameObject.Find("Bt_next");
			bt_retry = GameObject.Find("Bt_retry");
			bt_return = GameObject.Find("Bt_return");
			btVisible(false,false,false,false);
			goal.SetActive(false);
			particlesTrs.gameObject.SetActive(false);
		}
    
    	public virtual void FixedUpdate () {
			if(Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape))Application.LoadLevel("select");
			// Counts the stun down by the fixed step, so values of 1, 2 or 3 last that many
			// seconds.
			if(hukkiTime>0)hukkiTime-=Time.deltaTime;
			if(loopFlg && !gameoverFlg){
				// The camera follows vertically only while the player is above the goal's height,
				// but it always follows horizontally.
				if( thisTrs.position.y > goalTrs.position.y ){
					cameraTrs.position=new Vector3(
											cameraTrs.position.x,
											thisTrs.position.y + cameraOffset.y,
											cameraTrs.position.z
										);
				}
				cameraTrs.position=new Vector3(	
										thisTrs.position.x + cameraOffset.x,
										cameraTrs.position.y,
										cameraTrs.position.z
									);
				bgLongTrs.position=new Vector3(thisTrs.position.x,
											bgLongTrs.position.y,
											bgLongTrs.position.z);
				
				// When the player passes -4500, the sea jumps 4500 further and the threshold
				// becomes -9000, which keeps the water ahead of the player.
				if(thisTrs.position.x < seaKugiri){
					seaTrs.position=new Vector3(seaTrs.position.x - 4500,
											seaTrs.position.y,
											seaTrs.position.z);
					seaKugiri-=4500;
				}
				
				Vector3 moveDirection = new Vector3(-1,0,0);
				moveDirection *= speed;
				
				
				if(character.isGrounded){
					animation.CrossFade("run",0.1f);
					mant.SetActive(false);
					if(canJump){
						velocity.y = jumpSpeed;
						canJump=false;
					}
				}else if(kakkuuFlg && hukkiTime<=0){
					// Gliding speeds up by 3 per second, up to 50. Any trigger hit resets speed to
					// 13.
					if(speed<50)speed+=3*Time.deltaTime;
					animation.CrossFade("kakkuu",0.2f);
					mant.animation.CrossFade("kakkuu",0.2f);
					mant.SetActive(true);
					if(!kakkuuOutFlg){
						// With a negative Physics.gravity.y this raises velocity.y, so the glide
						// climbs until it passes 15. After that it loses speed and is held at
						// zero.
						velocity.y -= Physics.gravity.y * gravity * Time.deltaTime;
						if(velocity.y>15)kakkuuOutFlg=true;
						
					}else if(velocity.y>0){
						velocity.y += Physics.gravity.y * gravity * Time.deltaTime;
					}else{
						velocity.y=0;
					}
					moveDirection.x/=inAirMultiplier;
					moveDirection.z/=inAirMultiplier;
				}else{
					animation.CrossFade("jump",0.15f);
					mant.animation.CrossFade("jump",0.15f);
					mant.SetActive(false);
					velocity.y += Physics.gravity.y * gravity * Time.deltaTime;
					moveDirection.x/=inAirMultiplier;
					moveDirection.z/=inAirMultiplier;
				}
				
				moveDirection += velocity;
				// Gravity is added on top of velocity when not gliding. A glide instead sinks at a
				// fixed 7 units per second.
				if(!kakkuuFlg)moveDirection += Physics.gravity;
				else moveDirection.y -= 7;
				moveDirection *= Time.deltaTime;
				
				character.Move(moveDirection);
				// Clears the leftover jump or glide velocity on landing, so the next jump starts
				// from zero.
				if(character.isGrounded) velocity = Vector3.zero;
				FaceMovementDirection();
			}
		}
		
		/**
		 * Rotate the character to face the direction of
		 * the current movement.
		 */
		public virtual void FaceMovementDirection () {
			Vector3 horizontalVelocity = character.velocity;
			// The 0.1 threshold keeps the character from facing along a near-zero vector. Vertical
			// speed is included, so jumps tilt the character.
			if(horizontalVelocity.magnitude > 0.1f)thisTrs.forward = horizontalVelocity.normalized;
			
		}
		
		/**
		 * Stop input from controlling the character.
		 * 
		 * Call this when you want to disable input.
		 */
		public virtual void OnEndGame () {
			this.enabled = false;
		}
		
		/**
		 * Handles actions to take when the character
		 * enters a new objective.
		 * 
		 * @param	col	The collider part of the objective that the 
		 * 				character has entered.
		 */
		public virtual void OnTriggerEnter (Collider col) {
			// Every trigger resets speed, including the goal.
			speed = 13.0f;
			if(col.name == "Obj_Bird"){
				hukkiTime=1;
				audio.PlayOneShot(se_damage);
			}else if(col.name == "Obj_Tatumaki"){
				hukkiTime=2;
				audio.PlayOneShot(se_wind);
			}else if(col.name == "Obj_Thander"){
				hukkiTime=3;
				audio.PlayOneShot(se_thunder);
			}else if(col.transform.tag == "goal"){
				loopFlg=false;
			}
		}
		
		
		public virtual void checkGameOver () {
			// The player counts as fallen once 15 units below the goal's height. Setting
			// gameoverFlg also stops FixedUpdate from moving the character.
			if(thisTrs.position.y < goalTrs.position.y - 15){
				tmLength.text="game over";
				cameraTrs.parent=null;
				btVisible(true,true,false,true);
				
				// The splash, sound and popup run once, while the text and buttons are set again
				// on each check.
				if(!gameoverFlg){
					gameoverFlg=true;
					audio.PlayOneShot(se_foll);
					
					GameObject obj = (GameObject)Instantiate(Resources.Load("Particle_water",typeof(GameObject)));
					obj.transform.position=thisTrs.position;
					StartCoroutine(popupAid(1));
					NendAdIcon.Instance.Show();
				}
			}
		}
		
		
		/// <summary>
		/// The argument order is other, return, next, retry, not the order of the fields.
		/// </summary>
		public virtual void btVisible (bool m_oth,bool m_ret,bool m_nex,bool m_try) {
			bt_other.SetActive(m_oth);
			bt_return.SetActive(m_ret);
			bt_next.SetActive(m_nex);
			bt_retry.SetActive(m_try);
		}
		
		public virtual IEnumerator countDown () {
			yield return new WaitForSeconds(1f);
			audio.PlayOneShot(se_start);
    		// Sets the same flag that Start's loop runs on, after a one-second delay.
    		loopFlg=true;
			yield return new WaitForSeconds(1.5f);
			GameObject[] ready = GameObject.FindGameObjectsWithTag("ready");
			foreach(GameObject obj in ready){
				obj.SetActive(false);
			}
		}
		
		
		
		public virtual void touchSetting () {
			if(Input.touchCount==0){
	    		oneTopFlg=false;
	    		ray = GUIcamera.ScreenPointToRay(touchPos);
	    	}
	    	
	    		// A ray is built from the current pointer position only on the first frame of a
	    		// touch. Otherwise it is built from touchPos.
	    		if(Input.touchCount >= 1 && !oneTopFlg){
	    			ray = GUIcamera.ScreenPointToRay(Input.mousePosition);
	    			oneTopFlg=true;
	    		}else{
	    			ray = GUIcamera.ScreenPointToRay(touchPos);
	    		}
	    	
		}
		
		
		public virtual IEnumerator rayHit(){
	    	// Only colliders on layer 10, within 50 units, count as buttons.
	    	int layerMask = 1 << 10;
    		if(Physics.Raycast(ray,out hit,50,layerMask)){
    			if(hit.transform.gameObject.name == "Bt_next"){
    				guiTouched=true;
    				// Advancing selectStage before reloading the game scene makes stageBurn load
    				// the next stage prefab.
    				int selectStage = PlayerPrefs.GetInt("selectStage",1)+1;
    				PlayerPrefs.SetInt("selectStage",selectStage);
    				PlayerPrefs.Save();
    				
    				audio.PlayOneShot(se_select);
    				yield return new WaitForSeconds(0.5f);
					Application.LoadLevel("game");
    			}else if(hit.transform.gameObject.name == "Bt_retry"){
    				guiTouched=true;
    				audio.PlayOneShot(se_select);
    				yield return new WaitForSeconds(0.5f);
    				Application.LoadLevel("game");
    			}else if(hit.transform.gameObject.name == "Bt_select"){
    				NendAdIcon.Instance.Hide();
    				audio.PlayOneShot(se_select);
    				guiTouched=true;
    				yield return new WaitForSeconds(0.5f);
    				Application.LoadLevel("select");
    			}else if(hit.transform.gameObject.name == "Bt_other"){
    				gamefeatShow();
    			}else if(hit.transform.gameObject.name == "Bt_return"){
    				Aid.showDialog();
    				Application.LoadLevel("select");
    			}
    		}
		}
		
		public virtual void gamefeatShow () {
			AndroidJavaObject controller = new AndroidJavaObject("jp.basicinc.gamefeat.android.sdk.controller.GameFeatAppController");
			AndroidJavaClass player = 
	            new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	        AndroidJavaObject activity = 
	            player.GetStatic<AndroidJavaObject>("currentActivity");
	        controller.Call("show", activity);
		}
		
		
		public virtual void nextStageSetting () {
			int selectStage=PlayerPrefs.GetInt("selectStage",1);
			int clearStage = PlayerPrefs.GetInt("clearStage",0);
			// Stage 40 gets no next button.
			if(selectStage == 40){
				btVisible(true,true,false,false);
			}else{
				btVisible(true,true,true,false);
			}
			// clearStage keeps the highest stage cleared, so replaying an earlier stage does not
			// lower it.
			if(selectStage > clearStage)PlayerPrefs.SetInt("clearStage",selectStage);
			StartCoroutine(popupAid(selectStage));
		}
		
		public virtual IEnumerator popupAid (int m_stg) {
			yield return new WaitForSeconds(0.7f);
			// Range over ints excludes the upper bound, so this gives 1 to 3, a one-in-three
			// chance. Above stage 15 it gives 1 or 2, a one-in-two chance.
			int aidRnd = UnityEngine.Random.Range(1,4);
			if(m_stg>15) aidRnd = UnityEngine.Random.Range(1,3);
			if(aidRnd==1) Aid.showDialog();
		}
		
		
		public virtual void stageBurn () {
			int selectStage=PlayerPrefs.GetInt("selectStage",1);
			// Only the pass where i+1 equals selectStage instantiates, so exactly one stage prefab
			// loads. None loads if selectStage is below 1.
			for(int i=0;i<selectStage;i++){
				if(selectStage == i+1) myInstantiate("Stage/Stage" + selectStage);
			}
		}
		
		public virtual void myInstantiate (string m_src) {
			Instantiate(Resources.Load(m_src,typeof(GameObject)));
		}
		
		public virtual void clearEffect () {
			goal.SetActive(true);
			particlesTrs.gameObject.SetActive(true);
			audio.PlayOneShot(se_goal);
			tmLength.text="goal : " + 0;
		}
		
		public virtual void bgMove (Material m_mat,float m_spd) {
				Vector2 offset = m_mat.mainTextureOffset;
				offset.x += m_spd * Time.deltaTime;
				// Wraps the scroll back to 0 once it reaches 1 in either direction. For example,
				// 0.99 + 0.03 becomes 0.
				if(offset.x >= 1) offset.x = 0;
				else if(offset.x <= -1) offset.x = 0;
				m_mat.mainTextureOffset = offset;
		}
	}
