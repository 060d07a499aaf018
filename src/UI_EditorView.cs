using UnityEngine;
using System;
using SolJSON.Convert;

public class UI_EditorView : MonoBehaviour {

    public UI_Main m_mainView;

    public UI_ChooseMusic m_chooseMusic;

    public UI_ChooseModel m_chooseModelView;

    public UI_ChooseEffect m_chooseEffectView;

    public CYDAVIK_Json.CYDAVIK_Component m_musicCom = null;

    public CYDAVIK_Json.CYDAVIK_Component m_effectCom = null;

    public CYDAVIK_Json.CYDAVIK_Product m_modelData = null;

    UILabel title_label = null;

    UILabel chooseModel_label = null;

    UILabel chooseEffect_label = null;

    UILabel chooseMusic_label = null;

    UIInput customName_input;

    UIInput remark_input;

    public CYDAVIK_Json.CYDAVIK_PlayListItem m_updateItem = null;

    public UI_QHListView m_qhListView = null;

    public GameObject m_waitingObjs = null;

    GameObject m_delete_btn = null;

    void Awake() {
        chooseModel_label = transform.Find("editor_list/offset/offset/choose_model_btn/name")
                        .gameObject.GetComponent<UILabel>();
        chooseEffect_label =transform.Find("editor_list/offset/offset/choose_effect_btn/name")
                        .gameObject.GetComponent<UILabel>();
        chooseMusic_label = transform.Find("editor_list/offset/offset/choose_backmusic_btn/name")
                        .gameObject.GetComponent<UILabel>();

        customName_input = transform.Find("editor_list/offset/customName/input_name").GetComponent<UIInput>();

        remark_input = transform.Find("editor_list/offset/offset/choose_customcontent_btn/input_name")
                    .gameObject.GetComponent<UIInput>();

        m_delete_btn = transform.Find("delete_btn").gameObject;
    }

    void OnEnable() {
        if (m_updateItem != null) {

            m_delete_btn.SetActive(true);

            if (m_updateItem.product != null && m_updateItem.product.Count > 0 && m_modelData == null) {
                m_modelData = m_updateItem.product[0];
            }

            if (m_updateItem.materials != null && m_updateItem.materials.Count > 0) {
                for (int i = 0; i < m_updateItem.materials.Count; i++) {
                    CYDAVIK_Json.CYDAVIK_Component com = m_updateItem.materials[i];
                    if (com == null) {
                        continue;
                    } else if (com.type.Equals("sound") && m_musicCom == null) {
                        m_musicCom = m_updateItem.materials[i];
                    }
                    else if (com.type.Equals("special") && m_effectCom == null) {
                        m_effectCom = m_updateItem.materials[i];
                    }
                }
            }

            if (customName_input.value == string.Empty) {
                customName_input.value = m_updateItem.name;
            }
            if (remark_input.value == string.Empty) {
                remark_input.value = m_updateItem.remark;
            }

        } else {
            m_delete_btn.SetActive(false);
        }

        if (m_modelData != null) {
            chooseModel_label.text = m_modelData.name;
        } else {
            chooseModel_label.text = Localization.Get("plz_choose");
        }

        if (m_effectCom != null) {
            chooseEffect_label.text = m_effectCom.name;
        } else {
            chooseEffect_label.text = Localization.Get("not_have");
        }

        if (m_musicCom != null) {
            chooseMusic_label.text = m_musicCom.name;
        } else {
            chooseMusic_label.text = Localization.Get("not_have");
        }
    }

    void OnDisable() {

    }

    void restLabel() {
        m_modelData = null;
        m_musicCom = null;
        m_effectCom = null;

        m_updateItem = null;

        customName_input.value = string.Empty;
        customName_input.label.text = Localization.Get("plz_input_name");

        remark_input.value = string.Empty;
        remark_input.label.text = Localization.Get("plz_input_custom");

        chooseModel_label.text = Localization.Get("plz_choose");

        chooseEffect_label.text = Localization.Get("plz_choose");

        chooseMusic_label.text = Localization.Get("plz_choose");
    }


    void ClickBack() {
        restLabel();
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainView.gameObject);
    }

    void ClickDelete() {
        PromptManager.Instance().AddDialog(Localization.Get("is_delete_qh"), new DiagLogEvent(Yes), null);
    }

    void Yes() {
        string _Url = string.Format("{0}/api/member/playListItem/delete.jhtml", Config.URL);
        string _parameter = string.Format("pListId={0}&pListItemId={1}", m_qhListView.m_currentPlayList, m_updateItem.id);
        HttpClient.Instance().RegisterEvent(_Url + "?" + _parameter, DeleteCallBack);
        HttpClient.Instance().AsyncHttpPost(_Url, _parameter);
    }

    void DeleteCallBack( HttpClient.Message msg) {
        CYDAVIK_Json.CYDAVIK_Message message = JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_Message>(msg.s_result);
        if (message == null) {
            return;
        }
        PromptManager.Instance().AddPrompt(message.content);

        if (message.type.Equals("success")) {
            m_qhListView.DeleteQHItem(m_updateItem.id);
            restLabel();
            m_qhListView.m_is_update = true;
            SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainView.gameObject);          
        }
    }

    void ClickFinish() {
        int _effectId = 0;
        int _musicId = 0;
        int _modelId = 0;

        if (m_modelData != null) {
            chooseModel_label.text = m_modelData.name;
            _modelId = m_modelData.id;

            if (m_effectCom != null) {
                _effectId = m_effectCom.id;
            }
            if (m_musicCom != null) {
                _musicId = m_musicCom.id;
            }

        }
        else {
            PromptManager.Instance().AddPrompt(Localization.Get("choose_error_1"));
            return;
        }

        if (customName_input.value.Equals(string.Empty)) {
            PromptManager.Instance().AddPrompt(Localization.Get("coustom_name"));
            return;
        }

        WaitingManager.Instance().DisplayWaiting(m_waitingObjs, "EidtorWindows", 0f);

        if (m_modelData != null) {
            chooseModel_label.text = m_modelData.name;
            _modelId = m_modelData.id;
        }

        if (m_updateItem == null) {
            string _Url = string.Format("{0}/api/member/playListItem/add.jhtml", Config.URL);
            string _parameter = string.Format("name={0}&material={1}&model={2}&remark={3}&pid=0",
                Uri.EscapeDataString(customName_input.value), string.Format("{0},{1}",_effectId, _musicId),
                _modelId, Uri.EscapeDataString(remark_input.value));

            HttpClient.Instance().RegisterEvent(_Url + "?" + _parameter, EidtorAddCallBack);
            HttpClient.Instance().AsyncHttpPost(_Url, _parameter);
        } else {
            string _Url = string.Format("{0}/api/member/playListItem/modify.jhtml", Config.URL);
            string _parameter = string.Format("pListItem={0}&name={1}&material={2}&model={3}&remark={4}",
                m_updateItem.id, Uri.EscapeDataString(customName_input.value),
                string.Format("{0},{1}", _effectId, _musicId),
                _modelId, Uri.EscapeDataString(remark_input.value));

            HttpClient.Instance().RegisterEvent(_Url + "?" + _parameter, EidtorCallBack);
            HttpClient.Instance().AsyncHttpPost(_Url, _parameter);

        }
    }

    void EidtorCallBack( HttpClient.Message msg) {
        WaitingManager.Instance().HiddenWaiting(m_waitingObjs, "EidtorWindows");

        CYDAVIK_Json.CYDAVIK_ModifyImg message = JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_ModifyImg>(msg.s_result);

        if (message != null && message.code == 1) {
            if (m_updateItem != null) {
                System.Collections.Generic.List<CYDAVIK_Json.CYDAVIK_Component> _compoents = new System.Collections.Generic.List<CYDAVIK_Json.CYDAVIK_Component>();
                if (m_effectCom != null) {
                    _compoents.Add(m_effectCom);
                }
                if (m_musicCom != null) {
                    _compoents.Add(m_musicCom);
                }

                System.Collections.Generic.List<CYDAVIK_Json.CYDAVIK_Product> _products = new System.Collections.Generic.List<CYDAVIK_Json.CYDAVIK_Product>();
                if (m_modelData != null) {
                    _products.Add(m_modelData);
                }

                m_updateItem.Update(customName_input.value,remark_input.value, _compoents, _products, message.data);

                m_qhListView.UpdateImage(message.data);
            }

            restLabel();
            PromptManager.Instance().AddPrompt(Localization.Get("success"));
            m_qhListView.m_is_update = true;
            SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainView.gameObject);          
        } else {
            PromptManager.Instance().AddPrompt(Localization.Get("fail"));
        }
    }

    void EidtorAddCallBack(HttpClient.Message msg) {
        WaitingManager.Instance().HiddenWaiting(m_waitingObjs, "EidtorWindows");

        CYDAVIK_Json.CYDAVIK_Message message = JsonConverter.ToObject<CYDAVIK_Json.CYDAVIK_Message>(msg.s_result);
        if (message == null) {
            return;
        }

        PromptManager.Instance().AddPrompt(message.content);

        if (message.type.Equals("success")) {
            m_qhListView.RequestAll();
            restLabel();
            SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_mainView.gameObject);
        }

    }

    void ClickChooseModel() {
        m_chooseModelView.m_modelData = m_modelData;
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_chooseModelView.gameObject);
    }

    void ClickChooseEffect() {
        m_chooseEffectView.m_chooseComponent = m_effectCom;
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_chooseEffectView.gameObject);
    }

    void ClickChooseMusic() {
        m_chooseMusic.m_chooseComponent = m_musicCom;
        SwitchUIAnimation.Instance().SwitchUIAlpha(gameObject, m_chooseMusic.gameObject);
    }

    void Update() {
#if UNITY_ANDROID
        if (Application.platform == RuntimePlatform.Android &&
            Input.GetKeyDown(KeyCode.Escape)) {
            WaitingManager.Instance().HiddenWaiting(m_waitingObjs,"EidtorWindows");
            ClickBack();
            HttpClient.Instance().ClearAllRequest();
        }
#endif
    }

    void HiddenView() { gameObject.SetActive(false); }
    void ShowView() { gameObject.SetActive(true); }

    public void SetComponent(string type, CYDAVIK_Json.CYDAVIK_Component _com) {
        if (m_updateItem == null) {
            return;
        }

        if (m_updateItem.materials != null && m_updateItem.materials.Count > 0) {
            for (int i = 0; i < m_updateItem.materials.Count; i++) {
                CYDAVIK_Json.CYDAVIK_Component com = m_updateItem.materials[i];
                if (com != null && com.type.Equals(type)) {
                    m_updateItem.materials[i] = _com;
                    return;
                }
            }
        }
    }
}
