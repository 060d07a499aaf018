/*
 * Shows one loaded model in a 360, 270 or 180 layout, read from PlayerPrefs "QH_Angle". The layout
 * uses up to four square UITextures around the screen centre and one 3D slot per texture, each
 * slot holding a copy of the model. Awake lays out the textures. Start, when there is no switch
 * view, passes the model, effect and audio held by SwitchSceneManager to LoadModel. LoadModel
 * rebuilds the slot parents and attaches a loader whose finish callback, DisplayModel, fills the
 * slots, adds temporary effects and animates the layout. DisplayModel then schedules ResetModel,
 * which places the labels and removes those effects. m_starIndex picks the slots used and is
 * shared by all of these steps.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using CYDAVIK_Json;

public class UI_HQWindows : MonoBehaviour
{
	public UITexture m_Texture_left;

	public UITexture m_Texture_right;

	public UITexture m_Texture_up;

	public UITexture m_Texture_down;

	/// <summary>
	/// Scene anchors, one per slot; the index matches m_poslist, m_anglelist and m_allMaterails.
	/// </summary>
	public GameObject[] m_parentlist = new GameObject[4] ;

	public GameObject m_cameraParent;

	public GameObject m_back_btn;

	public GameObject m_screen_btn;


	/** 切换界面 */
	public GameObject m_switchObj;
	/** 等待界面 */
	public GameObject m_waitingObj;
	/// <summary>
	/// First child of each model copy placed by DisplayModel; ResetModel destroys the "effect"
	/// sibling of each entry and then empties the list.
	/// </summary>
	private List<GameObject> listobj = new List<GameObject>();
	/// <summary>
	/// Textures whose "Label" child is shown with the remark; each HQ layout method refills this
	/// list.
	/// </summary>
	private List<Transform> list_lab = new List<Transform>();
	/// <summary>
	/// Shown while a model loads and hidden when DisplayModel runs.
	/// </summary>
	public List<Transform> logolist = new List<Transform>();
	private Transform m_effect;
	private int m_resouseNumber = 0;
	/// <summary>
	/// NGUI pixel-size adjustment from UIRoot, used to turn screen pixels into UI units in the
	/// layout math.
	/// </summary>
	private float m_scale;

	private Vector3[] m_poslist = new Vector3[]{new Vector3(0,0,2.2f),new Vector3(0,0,2.2f),new Vector3(0,0,2.2f),new Vector3(0,0,2.2f)};
	private Vector3[] m_anglelist= new Vector3[]{new Vector3(0,0,-90),new Vector3(0,180,-90),new Vector3(0,90,180),new Vector3(0,90,0)};
	/// <summary>
	/// Per-slot "parent" objects built in LoadModel; clearMaterial destroys and nulls them before
	/// each load, and LoadEffect skips null slots.
	/// </summary>
	public GameObject[] m_allMaterails = new GameObject[4];
	/// <summary>
	/// First slot in use: 0 for 360 (slots 0 to 3), 1 for 270 (slots 1 to 3), 2 for 180 (slot 3
	/// only).
	/// </summary>
	private int m_starIndex = 1;
	private int m_currentAngle = 360;

	private CYDAVIK_ModelData m_currentModel;
	private CYDAVIK_Component m_currentEffect;
	private CYDAVIK_Component m_currentAudio;
	private string m_remrak = string.Empty;
	private Transform m_textures_tran;
	/// <summary>
	/// Duration 0.1 is not 2, so the layout is set without animation. An angle other than 360, 270
	/// or 180 skips the layout and keeps m_starIndex at 1, and a non-numeric value makes int.Parse
	/// throw.
	/// </summary>
	void Awake () 
	{
		m_scale = UIRoot.GetPixelSizeAdjustment(this.gameObject);
		string value = PlayerPrefs.GetString ("QH_Angle", "360");
		int ang = int.Parse (value);
		if (ang == 360) 
		{
			m_starIndex = 0;
			HQ360 (0.1f);
		} 
		else if(ang == 270)
		{
			m_starIndex = 1;
			HQ270 (0.1f);
		}
		else if(ang == 180)
		{
			m_starIndex = 2;
			HQ180 (0.1f);
		}
	}

	// Use this for initialization
	void Start () 
	{
		// May be null when there is no "Textures" child; every loop over it checks for that first.
		m_textures_tran = transform.Find ("Textures");
		// With no switch view, the data comes from SwitchSceneManager; when a switch view is set,
		// nothing is loaded here.
		if (m_switchObj == null) 
		{
			m_currentModel = SwitchSceneManager.Instance ().m_localModelData;
			m_currentEffect = SwitchSceneManager.Instance ().m_localEffect;
			m_currentAudio = SwitchSceneManager.Instance ().m_localAudio;
			m_remrak = SwitchSceneManager.Instance ().m_remark;
			// Started on ApplicationMain's manager, so disabling this object does not stop it;
			// ClickBack stops it through StopAllCoroutines on that manager.
			ApplicationMain.GetManager ().StartCoroutine (LoadModel (m_currentModel, m_currentEffect, m_currentAudio));
		} 
	}

	void OnEnable()
	{
		AudioManager.Instance ().Play ();
		// IntervalCallBack hides the back button again after ClickScreen shows it; OnDisable
		// unregisters it.
		ServerTime.Instance ().RegisterTriggerTime (3f, true, new TimeCallBack (IntervalCallBack));
		m_cameraParent.SetActive (true);
	}

	void OnDisable()
	{
		WaitingManager.Instance().HiddenWaiting();
		list_lab.Clear ();
		ServerTime.Instance ().UnRegisterTriggerTime (new TimeCallBack (ResetModel));
		// Shrinks every texture to 1x1 until the next HQ layout call sizes it again.
		m_Texture_left.width = 1;
		m_Texture_left.height = 1;
		m_Texture_right.width = 1;
		m_Texture_right.height = 1;
		m_Texture_down.width = 1;
		m_Texture_down.height = 1;
		m_Texture_up.width = 1;
		m_Texture_up.height = 1;
		// Runs before listobj is emptied, so the effect cleanup loop in ResetModel finds the
		// entries the cancelled timer would have removed.
		ResetModel ();
		listobj.Clear ();
		if (AudioManager.Instance () != null) 
		{
			AudioManager.Instance ().Stop ();
		}
		// Start reads this field, so it is cleared here.
		SwitchSceneManager.Instance ().m_localAudio = null;
		ServerTime.Instance ().UnRegisterTriggerTime (new TimeCallBack (IntervalCallBack));
		m_back_btn.SetActive(false);
		m_screen_btn.SetActive(true);
		// LoadModel later turns these to the QH_Dir angle.
		if (m_textures_tran != null && m_textures_tran.childCount > 0)
		{
			for (int i = 0; i < m_textures_tran.childCount; i++) 
			{
				m_textures_tran.GetChild (i).localEulerAngles = new Vector3 (0, 0, 180);
			}
		}
		if(m_cameraParent==null)
		{
			return ;
			}
		m_cameraParent.SetActive (false);
	}

	/// <summary>
	/// Order: show logos, destroy old slots, set background audio, read angle and direction, rotate
	/// textures, build slots, start the model loader, then load or download the effect. It waits
	/// only on a cached effect; the model result arrives later through DisplayModel.
	/// </summary>
	public IEnumerator LoadModel(CYDAVIK_ModelData model ,CYDAVIK_Component  effect,CYDAVIK_Component audio)
	{
		SetLogoStat (true);
		clearMaterial ();
		if (audio != null) 
		{
			AudioManager.Instance().requestBgAudio(audio.path,(int)audio.fileSize);
		}
		else
		{
			AudioManager.Instance().clearBgAudio();
		}
		// Read again so m_starIndex matches the stored setting at load time; DisplayModel redoes
		// the layout with this index.
		string value = PlayerPrefs.GetString ("QH_Angle", "360");
		int ang = int.Parse (value);
		if (ang == 360) 
		{
			m_starIndex = 0;
		} 
		else if(ang == 270)
		{
			m_starIndex = 1;
		}
		else if(ang == 180)
		{
			m_starIndex = 2;
		}
		// Z rotation in degrees for every texture; a non-numeric value falls back to 0.
		string dir = PlayerPrefs.GetString ("QH_Dir", "0");
		float qh_direct = 0;
		if(!float.TryParse(dir,out qh_direct))
		{
			qh_direct = 0;
		}
		if (m_textures_tran != null && m_textures_tran.childCount > 0)
		{
			for (int i = 0; i < m_textures_tran.childCount; i++) 
			{
				m_textures_tran.GetChild (i).localEulerAngles = new Vector3(0, 0, qh_direct);
			}
		}
		m_currentAngle = ang;
		m_currentModel = model;
		m_currentEffect = effect;
		m_currentAudio = audio;
		// At 180 only slot 3 gets a parent, placed under m_parentlist[3] with pose 1 and angle 3,
		// and m_parentlist[3] is the object that gets enabled.
		if(m_starIndex == 2)
		{
			if(m_allMaterails[1] == null)
			{
				GameObject parent = new GameObject("parent");
				Helper.SetGameObjectLayer(parent,LAYER.AR);
				m_parentlist[3].SetActive(true);
				parent.transform.parent = m_parentlist[3].transform;
				// An x scale of -1 mirrors each slot horizontally.
				parent.transform.localScale = new Vector3(-1, 1, 1);
				parent.transform.localPosition = m_poslist[1];
				parent.transform.localEulerAngles = m_anglelist[3];
				Rotate360 rotate = parent.AddComponent<Rotate360>();
				rotate.angle = 10;
				m_allMaterails[3] = parent;
			}
		}
		else
		{
			// 360 builds slots 0 to 3 and 270 builds slots 1 to 3; any other angle reuses the
			// previous m_starIndex.
			for(int i = m_starIndex; i < 4; i++)
			{
				if(m_allMaterails[i] == null)
				{
					GameObject parent = new GameObject("parent");
					Helper.SetGameObjectLayer(parent,LAYER.AR);
					m_parentlist[i].SetActive(true);
					parent.transform.parent = m_parentlist[i].transform;
					parent.transform.localScale = new Vector3(-1, 1, 1);
					parent.transform.localPosition = m_poslist[i];
					parent.transform.localEulerAngles = m_anglelist[i];
					Rotate360 rotate = parent.AddComponent<Rotate360>();
					rotate.angle = 10;
					m_allMaterails[i] = parent;
				}		
			}
		}
		if(model != null)
		{
			m_currentModel = model;
			// Empty host at the origin; the loader component added to it calls DisplayModel with
			// the finished object.
			GameObject modelObj = new GameObject();
			modelObj.transform.position = Vector3.zero;
			modelObj.transform.localEulerAngles = Vector3.zero;
			modelObj.transform.localScale = new Vector3(1, 1, 1);
			WaitingManager.Instance().DisplayWaiting(m_waitingObj, "LoadModelZip", 10);
			// Type 3 uses LoadFBXZip and every other type uses LoadModelZip; both report through
			// DisplayModel.
			if(model.type == 3)
			{
				LoadFBXZip fbxZip = modelObj.AddComponent<LoadFBXZip>();
				fbxZip.m_currentModel = model;
				fbxZip.m_waitingObj = m_waitingObj;
				fbxZip.m_finish = new LoadFBXZip.LoadMoelZipFinish(DisplayModel);
			}
			else
			{
				LoadModelZip modelZip = modelObj.AddComponent<LoadModelZip>();
				modelZip.m_currentModel = model;
				modelZip.m_waitingObj = m_waitingObj;
				modelZip.m_finish = new LoadModelZip.LoadMoelZipFinish(DisplayModel);
			}
		}
		
		if(effect != null)
		{
			string url = effect.path;
			// Keeps the text after the last '/': "a/b/fx.assetbundle" gives "fx.assetbundle"; with
			// no '/', LastIndexOf returns -1 and the whole string is kept.
			string fileName = url.Substring(url.LastIndexOf('/') + 1,url.Length - url.LastIndexOf('/') - 1);
			string filePath = string.Format ("{0}res/{1}/{2}", ResourceManager.Instance().GetSavePath(),"Effect", fileName);
			// A cached file is loaded at once and awaited; otherwise a download is requested, and
			// EffectDownCallBack loads the effect after this coroutine has finished.
			if(File.Exists(filePath))
			{
				string loadPath = string.Format("Effect/{0}",fileName);
				yield return ApplicationMain.GetManager().StartCoroutine(LoadEffect(loadPath)); 
			}
			else
			{
				// A ".temp" file holds a partial download, and its length becomes the start
				// offset. For example, with 40000 bytes present and fileSize 100000, star is 40000
				// and end is 100000.
				string tempPath = string.Format("{0}res/{1}/{2}.temp", ResourceManager.Instance().GetSavePath(),"Effect", fileName);
				int star = 0;
				int end = (int)effect.fileSize;
				if(File.Exists(tempPath))
				{
					FileStream fs = new FileStream(tempPath,FileMode.Open);
					star = (int)fs.Length;
					fs.Close();
				}
				FileDownManager.Instance ().requestModelDown (effect.path, star, end, "Effect", string.Empty, new FileDownManager.FileDownEvent (EffectDownCallBack));
			}
		}
		yield return 0;
	}

	/// <summary>
	/// Rebuilds the same "Effect/&lt;name&gt;" path as LoadModel, so the download must be saved
	/// under the URL's last segment.
	/// </summary>
	private void EffectDownCallBack(string url)
	{
		string fileName = url.Substring(url.LastIndexOf("/") + 1,url.Length - url.LastIndexOf("/") - 1);
		string loadPath = string.Format("Effect/{0}",fileName);
		ApplicationMain.GetManager().StartCoroutine(LoadEffect(loadPath)); 
	}

	/// <summary>
	/// A visible back button is swapped back for the screen button on the next trigger.
	/// </summary>
	private void IntervalCallBack()
	{
		if (m_back_btn.activeSelf) 
		{
			m_screen_btn.SetActive (true);
			m_back_btn.SetActive (false);
		}
	}

	// Update is called once per frame
	void Update () 
	{
		// Hides the waiting view and drops all pending HTTP requests before leaving.
		if(Application.platform == RuntimePlatform.Android)
		{
			if (Input.GetKeyDown (KeyCode.Escape)) { 
				WaitingManager.Instance().HiddenWaiting(m_waitingObj, "HQWindows");
				HttpClient.Instance().ClearAllRequest();
				ClickBack();
			}
		}
	}

	/// <summary>
	/// Each texture is a third of the scaled width and is placed one texture width from the centre.
	/// With scaled width 1080, TextureWH is 360 and leftpos is 540 - 180 = 360, so left sits at x
	/// -360, right at x 360, up at y 360 and down at y -360, leaving an empty centre square 360
	/// wide.
	/// </summary>
	private void HQ360(float duration)
	{
		float ScrnW = Screen.width * m_scale;
		float TextureWH = ScrnW / 3f;
		float leftpos = ScrnW / 2f - TextureWH / 2f;
		float uppos = ScrnW / 2f - TextureWH / 2f;
		float rightpos = ScrnW / 2f + TextureWH / 2f;
		float downpos = ScrnW / 2f + TextureWH / 2f; 
		hight = TextureWH;
		// Runs before list_lab is replaced, so labels from the previous layout are hidden too.
		hideLabel();
		list_lab.Clear ();
		list_lab.Add(m_Texture_left.transform);
		list_lab.Add(m_Texture_right.transform);
		list_lab.Add(m_Texture_up.transform);
		list_lab.Add(m_Texture_down.transform);
		m_Texture_left.width = (int)TextureWH;
		m_Texture_left.height = (int)TextureWH;
		m_Texture_right.width = (int)TextureWH;
		m_Texture_right.height = (int)TextureWH;
		m_Texture_up.width = (int)TextureWH;
		m_Texture_up.height = (int)TextureWH;
		m_Texture_down.width = (int)TextureWH;
		m_Texture_down.height = (int)TextureWH;

		Vector3 leftPos = new Vector3(-leftpos, 0f, 0f);
		Vector3 rightPos = new Vector3(leftpos, 0f, 0f);
		Vector3 upPos = new Vector3(0f, uppos, 0f);
		Vector3 downPos = new Vector3(0f, -uppos, 0f);


		Vector3 leftpos2 = new Vector3(-rightpos, 0f, 0f);
		Vector3 rightpos2 = new Vector3(rightpos, 0f, 0f);
		Vector3 uppos2 = new Vector3(0f, downpos, 0f);
		Vector3 downpos2 = new Vector3(0f, -downpos, 0f);
		m_Texture_left.transform.localPosition = leftPos;
		m_Texture_right.transform.localPosition = rightPos;
		m_Texture_up.transform.localPosition = upPos;
		m_Texture_down.transform.localPosition = downPos;

		// Only DisplayModel passes 2: the textures start tiny and EnterScale grows them over 2
		// seconds. Any other duration sets scale 1 at once.
		if(duration == 2)
		{
			m_Texture_left.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			m_Texture_right.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			m_Texture_up.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			m_Texture_down.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			MoveAnimationManager.Instance().EnterScale(m_Texture_left.gameObject, Vector3.zero, Vector3.one, duration);
			MoveAnimationManager.Instance().EnterScale(m_Texture_right.gameObject, Vector3.zero, Vector3.one, duration);
			MoveAnimationManager.Instance().EnterScale(m_Texture_up.gameObject, Vector3.zero, Vector3.one, duration);
			MoveAnimationManager.Instance().EnterScale(m_Texture_down.gameObject, Vector3.zero, Vector3.one, duration);
		}
		else
		{
			m_Texture_left.transform.localScale = Vector3.one;
			m_Texture_right.transform.localScale = Vector3.one;
			m_Texture_up.transform.localScale = Vector3.one;
			m_Texture_down.transform.localScale =Vector3.one;
		}

	}

	/// <summary>
	/// Left is shrunk out of view; the other three fit two columns by three rows. At 1080x1920 with
	/// scale 1, pic is min(540, 640) = 540, giving right at (270, 0), up at (-270, 540) and down at
	/// (-270, -540).
	/// </summary>
	private void HQ270(float duration)
	{
		if (m_starIndex == 1) 
		{
			m_parentlist[0].SetActive (false);
		}
		float scrWidth = Screen.width;
		float scrHight = Screen.height; 
		float pic = Mathf.Min (scrWidth / 2f, scrHight / 3f) * m_scale;
		hight = pic;
		hideLabel();
		list_lab.Clear ();
		list_lab.Add(m_Texture_right.transform);
		list_lab.Add(m_Texture_up.transform);
		list_lab.Add(m_Texture_down.transform);
		m_Texture_right.width = (int)pic;
		m_Texture_right.height = (int)pic;
		m_Texture_up.width = (int)pic;
		m_Texture_up.height = (int)pic;
		m_Texture_down.width = (int)pic;
		m_Texture_down.height = (int)pic;


		float cctPosX = pic / 2;
		Vector3 RgtPos = new Vector3(cctPosX, 0, 0);
		Vector3 TopPos = new Vector3(-cctPosX, pic, 0);
		Vector3 DwnPos = new Vector3(-cctPosX, -pic, 0);
		m_Texture_left.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
		m_Texture_right.transform.localPosition = RgtPos;
		m_Texture_up.transform.localPosition = TopPos;
		m_Texture_down.transform.localPosition = DwnPos;


		if(duration == 2)
		{
			m_Texture_right.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			m_Texture_up.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			m_Texture_down.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			MoveAnimationManager.Instance().EnterScale(m_Texture_right.gameObject, Vector3.zero, Vector3.one, duration);
			MoveAnimationManager.Instance().EnterScale(m_Texture_up.gameObject, Vector3.zero, Vector3.one, duration);
			MoveAnimationManager.Instance().EnterScale(m_Texture_down.gameObject, Vector3.zero, Vector3.one, duration);
		}
		else
		{
			m_Texture_right.transform.localScale = Vector3.one;
			m_Texture_up.transform.localScale =Vector3.one;
			m_Texture_down.transform.localScale =Vector3.one;
		}

	}

	/// <summary>
	/// Only the down texture stays, centred and sized to the smaller screen side; the others move
	/// to x -10000 and shrink. At 1080x1920 with scale 1, pic is 1080 and hight is 1050.
	/// </summary>
	private void HQ180(float duration)
	{
		if (m_starIndex == 2) 
		{
			m_Texture_left.transform.localPosition = new Vector3(-10000, 0, 0);
			m_Texture_up.transform.localPosition  = new Vector3(-10000, 0, 0);
			m_Texture_down.transform.localPosition = new Vector3(-10000, 0, 0);
			m_parentlist [0].SetActive (false);
			m_parentlist [2].SetActive (false);
			m_parentlist [1].SetActive (false);
		} 
		float scrWidth = Screen.width;
		float scrHight = Screen.height; 
		float pic = (scrWidth > scrHight?scrHight:scrWidth) * m_scale;
		hight = pic - 30; 
		hideLabel();
		list_lab.Clear ();
		list_lab.Add(m_Texture_down.transform);
		m_Texture_down.width = (int)pic;
		m_Texture_down.height = (int)pic;

		Vector3 MiddPos = new Vector3(0, 0 , 0);
		m_Texture_down.transform.localPosition = MiddPos;
		m_Texture_left.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
		m_Texture_up.transform.localScale =  new Vector3(0.001f, 0.001f, 0.001f);
		m_Texture_right.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
		// Unlike the other layouts, EnterScale is called whatever the duration.
		if(duration == 2)
		{
			m_Texture_down.transform.localScale =  new Vector3(0.01f, 0.01f, 0.01f);
		}
		else
		{
			m_Texture_down.transform.localScale = Vector3.one;
		}
		MoveAnimationManager.Instance().EnterScale(m_Texture_down.gameObject, Vector3.zero, Vector3.one, duration);
	}

	/// <summary>
	/// StopAllCoroutines ends every coroutine on ApplicationMain's manager, including LoadModel and
	/// LoadEffect. ApplicationMain is kept across the scene load.
	/// </summary>
	void ClickBack()
	{
		ApplicationMain.GetManager().StopAllCoroutines();
		gameObject.SetActive (false);
		if (m_switchObj != null) 
		{
			m_switchObj.SetActive(true);
		}
		else
		{
			GameObject appMain = GameObject.Find("ApplicationMain");
			Object.DontDestroyOnLoad(appMain);
			GameObject main = UI_LoadingManager.Instance().GetGameObject("UI_Main");
			if(main != null)
			{
				main.SetActive(true);
				Object.DontDestroyOnLoad(main);
			}
			else
			{
				SceneManager.LoadScene("UI_Main");
			}
		}
	}

	/// <summary>
	/// The back button stays visible until IntervalCallBack next fires.
	/// </summary>
	void ClickScreen()
	{
		m_back_btn.SetActive(true);
		m_screen_btn.SetActive(false);
	}

	/// <summary>
	/// In 180 mode the single model goes under slot 3. Otherwise the loaded object fills the first
	/// used slot and Instantiate copies fill the rest. Each model needs at least one child for
	/// GetChild(0).
	/// </summary>
	void DisplayModel(GameObject finish)
	{
		SetLogoStat (false);
		if(m_starIndex == 2)
		{
			GameObject model = finish;
			model.name = "model";
			Helper.SetGameObjectLayer(model,LAYER.AR);
			m_parentlist[3].SetActive(true);
			model.transform.parent = m_allMaterails[3].transform;
			model.transform.localPosition = Vector3.zero;
			model.transform.localScale = Vector3.one;
			model.transform.localEulerAngles = Vector3.zero;
			listobj.Add(model.transform.GetChild(0).gameObject);
		}
		else
		{
			for(int i = m_starIndex; i < 4;i++)
			{
				GameObject model = null;
				if(i == m_starIndex)
				{
					model =  finish;
				}
				else
				{
					model = GameObject.Instantiate(finish);
				}
				listobj.Add(model.transform.GetChild(0).gameObject);
				model.name = "model";
				Helper.SetGameObjectLayer(model,LAYER.AR);
				// Returning here skips the effects, the layout and the ResetModel scheduling.
				if(m_allMaterails[i] == null)
				{
					return ;
				}
				model.transform.parent = m_allMaterails[i].transform;
				model.transform.localPosition = Vector3.zero;
				model.transform.localScale = Vector3.one;
				model.transform.localEulerAngles = Vector3.zero;
			}
		}
		// The "effect" child of this window is the template; one shown copy goes beside each
		// recorded model child.
		m_effect = transform.Find("effect");
		for(int i=0;i<listobj.Count;i++)
		{
			if(listobj[i] == null)
			{
				continue;
			}
			Transform effect = Object.Instantiate(m_effect);
			effect.parent = listobj[i].transform.parent;
			effect.name = "effect";
			effect.localScale = Vector3.one;
			effect.localPosition = Vector3.zero;
			effect.gameObject.SetActive(true);
		}
		if(m_starIndex == 0)
		{
			HQ360(2f);
		}
		else if(m_starIndex == 1)
		{
			HQ270(2f);
		}
		else if(m_starIndex == 2)
		{
			HQ180(2f);
		}
		// Uses the same 2 seconds as the grow-in animation started just above.
		ServerTime.Instance().RestRegisterTime(2f ,new TimeCallBack(ResetModel));
	}

	/// <summary>
	/// Unregisters itself so it acts once per display. Effects from LoadEffect are named by slot
	/// index rather than "effect", so they stay.
	/// </summary>
	void ResetModel()
	{
		calculateLabelPos();

		ServerTime.Instance().UnRegisterTriggerTime(new TimeCallBack(ResetModel));
		for(int i=0;i<listobj.Count;i++)
		{
			Transform effect = listobj[i].transform.parent.Find("effect");
			if(effect!=null)
			{
				effect.gameObject.SetActive(false);
				Destroy(effect.gameObject);	
			}
		}
		listobj.Clear();
	}

	/// <summary>
	/// The first non-null slot gets the loaded object and the other slots get copies, each at half
	/// scale and named by slot index; for 270 that gives "1", "2" and "3".
	/// </summary>
	IEnumerator  LoadEffect(string path)
	{
		ResourceManager.GameObjectHolder effectHolder = new ResourceManager.GameObjectHolder ();
		yield return ApplicationMain.GetManager().StartCoroutine(ResourceManager.Instance().CreateGameObjectAsyncAssetBundle (effectHolder, path, typeof(GameObject), null));
		if (effectHolder.obj == null) 
		{
			yield break;
		}
		int index = 0;
		for(int i= 0 ; i<m_allMaterails.Length;i++)
		{
			GameObject materail = m_allMaterails[i];
			if (materail != null)
			{
				GameObject effect = null;
				if(index == 0)
				{
					effect = effectHolder.obj; 
				}
				else
				{
					effect = GameObject.Instantiate(effectHolder.obj);
				}
				index++;
				effect.SetActive(true);
				Helper.SetGameObjectLayer(effect , LAYER.AR);
				effect.name = i.ToString();
				effect.transform.parent = materail.transform;
				effect.transform.localPosition = Vector3.zero;
				effect.transform.localEulerAngles = Vector3.zero;
				effect.transform.localScale = new Vector3(0.5f,0.5f,0.5f);
			}
		}
		m_resouseNumber -- ;
		yield return 0;	
	}

	/// <summary>
	/// Destroying a slot parent also removes the models and effects under it, so LoadModel has to
	/// rebuild the slots.
	/// </summary>
	private void clearMaterial()
	{
		for(int i = 0 ;i < m_allMaterails.Length;i++)
		{
			if(m_allMaterails[i]!=null)
			{
				Destroy(m_allMaterails[i]);
				m_allMaterails[i] = null;
			}
		}
	}
	/// <summary>
	/// Set by each layout method; calculateLabelPos negates it and offsets labels by half of it.
	/// </summary>
	private float hight = 0;
	private void calculateLabelPos()
	{
		// With hight 360 going in, it becomes -360, and the labels of left, right, up and down
		// land at x 180, x -180, y -180 and y 180. Each call flips the sign again unless a layout
		// method resets it first.
		hight = -hight;
		for (int i = 0; i < list_lab.Count; i++) 
		{
			// Each listed texture must have a "Label" child with a UILabel. Names other than left,
			// right, up and down keep their current position.
			Transform label = list_lab[i].Find("Label");
			label.GetComponent<UILabel>().text = m_remrak;
			if(list_lab[i].name.Equals("left"))
			{
				label.localPosition = new Vector3(-hight/2, 0, 0);
			}
			else if(list_lab[i].name.Equals("right"))
			{
				label.localPosition = new Vector3(hight/2,0,0);
			}
			else if(list_lab[i].name.Equals("up"))
			{
				label.localPosition = new Vector3(0, hight/2, 0);
			}
			else if(list_lab[i].name.Equals("down"))
			{
				label.localPosition = new Vector3(0, -hight/2, 0);
			}
			label.gameObject.SetActive(true);
		}
	}

	private void hideLabel()
	{
		for (int i = 0; i < list_lab.Count; i++) 
		{
			list_lab[i].Find("Label").gameObject.SetActive(false);
		}
	}

	private void SetLogoStat(bool stat)
	{
		for (int i = 0; i < logolist.Count; i++) 
		{
			logolist[i].gameObject.SetActive(stat);
		}
	}
}
