/*
 * Holds a model record and an existence flag on an icon object.
 */
using UnityEngine;
using CYDAVIK_Json;

public class UI_ClickModelIcon : MonoBehaviour 
{
    public CYDAVIK_ModelData m_model;
    public bool m_existObj = false;

}
