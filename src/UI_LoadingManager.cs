/*
 * Keeps one lazily created map from string keys to UI GameObjects, so back handlers can reuse an
 * existing "UI_Main" instead of reloading its scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_LoadingManager
{
	private static UI_LoadingManager m_uiManager;
	private Dictionary<string, GameObject> m_allNotDestroys = new Dictionary<string, GameObject>();
	
	public static UI_LoadingManager Instance()
	{
		if (m_uiManager == null)
		{
			m_uiManager = new UI_LoadingManager();
		}
		return m_uiManager;
	}
	/**
	 *  获取界面对象
	 */
	public GameObject GetGameObject(string key){
		GameObject uiObj = null;
		if(m_allNotDestroys.ContainsKey(key))
		{
			m_allNotDestroys.TryGetValue(key,out uiObj);
		}
		return uiObj;
	}
	/**
	 * 添加界面对象
	 */
	public bool AddGameObject(string key ,GameObject obj)
	{
		if (m_allNotDestroys.ContainsKey(key)) 
		{
			return true;
		} 
		else 
		{
			m_allNotDestroys.Add(key,obj);
		}
		return false;
	}
	/**
	 * 删除界面对象
	 */
	public bool RemoveGameObject(string key)
	{
		if (m_allNotDestroys.ContainsKey(key)) 
		{
			m_allNotDestroys.Remove(key);
			return true;
		} 
		return false;
	}
	/**
	 * 清空
	 */
	public void Clear()
	{
		m_allNotDestroys.Clear();
	}
	
}
