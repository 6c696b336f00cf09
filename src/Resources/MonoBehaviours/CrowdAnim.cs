/*
 * Cycles crowd textures on grandstand materials: Start keeps the renderer's materials whose names
 * contain a fixed substring, and Update sets their main texture from an index that advances with
 * time.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrowdAnim : MonoBehaviour
{
	private const uint maxCrowdTextures = 15;
	
	public Renderer crowdMesh;
	public Texture[] crowdTextureList = new Texture[maxCrowdTextures];
	public float crowdSpeed = 30f;
	
	private List<Material> crowdMaterials = new List<Material>();
	
	void Start()
	{
		if (crowdMesh)
		{
			foreach (Material m in crowdMesh.materials)
			{
				if (m.name.Contains("Grandstand_Crowd_v2"))
				{
					crowdMaterials.Add(m);	
				}
			}
		}
	}

	
	void Update()
	{
		foreach(Material m in crowdMaterials)
		{
	        float time = Time.time;
			time *= crowdSpeed;
			// The cast truncates before the modulo: 2.1 s × 30 = 63, and 63 % 15 gives texture 3.
			uint texId = (uint)time % maxCrowdTextures;
			m.SetTexture("_MainTex", crowdTextureList[texId]);
		}
	}
}
