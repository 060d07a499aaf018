/*
 * Spherical coordinate made of distance d and two angles in degrees. v is measured from the +Y
 * axis, and h lies in the XZ plane from +X toward +Z. It converts to and from Vector3,
 * interpolates, clones, and parses from "d,v,h" text.
 */
using System;
using UnityEngine;

[Serializable]
public class Polar:ICloneable {

	public float d;//径向距离
	public float v;//垂直角度
	public float h;//水平角度
	
	public Polar()
	{
		
	}
	
	public Polar(float d_, float v_, float h_)
	{
		d = d_;
		v = v_;
		h = h_;
	}
	/// <summary>
	/// 将笛卡尔坐标，转换为极坐标,左手系
	/// </summary>
	/// <param name="pos"></param>
	public Polar(Vector3 pos)
	{
		d = pos.magnitude;
		// The angle from +Y comes from the horizontal length against y. For (1,0,0), v =
		// atan2(1,0) = 90 and h = 0.
		v = Mathf.Atan2 (Mathf.Sqrt (pos.x * pos.x + pos.z * pos.z), pos.y) * Mathf.Rad2Deg;
		h = Mathf.Atan2 (pos.z, pos.x) * Mathf.Rad2Deg;

	}
	/// <summary>
	/// 通过垂直角垂直角  计算笛卡尔坐标下的方向
	/// </summary>
	/// <value>The direction.</value>
	public Vector3 Direction
	{
		get
		{
			// Unit vector, the inverse of the constructor: v=90, h=0 gives (1,0,0), and v=0 gives
			// (0,1,0) for any h.
			return new Vector3(Mathf.Sin(v*Mathf.Deg2Rad)*Mathf.Cos(h*Mathf.Deg2Rad),Mathf.Cos(v*Mathf.Deg2Rad),Mathf.Sin(v*Mathf.Deg2Rad)*Mathf.Sin(h*Mathf.Deg2Rad));
		}
	}

	#region ICloneable 成员

	public object Clone()
	{
		return new Polar() { d = this.d, h = this.h, v = this.v };
	}

	#endregion
    /// <summary>
    /// 获得笛卡尔坐标下的具体坐标
    /// </summary>
    /// <returns></returns>
	public Vector3 GetPos()
	{
		return this.Direction * d;
	}

	/// <summary>
	/// 极坐标线性差值
	/// </summary>
	/// <param name="a"></param>
	/// <param name="b"></param>
	/// <param name="rate"></param>
	/// <returns></returns>
	public static Polar Lerp(Polar a, Polar b, float rate)
	{
		// LerpAngle takes the short way round: h from 350 to 10 at rate 0.5 gives 360, the same
		// heading as 0.
		return new Polar(Mathf.Lerp(a.d, b.d, rate), Mathf.LerpAngle(a.v, b.v, rate), Mathf.LerpAngle(a.h, b.h, rate));
	}

	public static Polar Parse(string value)
	{
		var split = value.Split(new char[] { ',' });
		// Fewer than three fields logs and returns null. Extra fields are ignored, and float.Parse
		// throws on non-numeric text.
		if (split == null ||split.Length<3)
		{
			Helper.LogError("StringToVector fail!");
			return null;
		}
		float d = float.Parse(split[0]);
		float v = float.Parse(split[1]);
		float h = float.Parse(split[2]);
		
		return new Polar(d, v, h);
	}
}
