using UnityEngine;

/// <summary>
/// A place for a car model in a scene (the race shop car, the cars of an action sequence): instances the
/// prefab of the car to show as a child and paints it with a driver's vinyl.
/// </summary>
public class SwappableCar : MonoBehaviour
{
    // The car model currently shown
    public Transform carInstance;

    // Child object carrying the car's shadow
    public string shadowObjectName = "Shadow";

    // Render queue that draws the shadow after the opaque geometry, so that it is depth tested against the ground
    public int shadowRenderQueue = 2500;

    private GameObject currentPrefab;
    private Cubemap currentCubemap;

    // Shows the given car, painted with the vinyl; forceNewInstance re-instances the model even when the
    // prefab has not changed (otherwise only the vinyl is changed)
    public void ChangeCar(GameObject carPrefab, Texture2D vinyl, bool forceNewInstance)
    {
        if (carPrefab == null)
        {
            DebugOut.LogWarning(string.Format("{0}: no car prefab to show", name));
        }
        else if (forceNewInstance || carInstance == null || carPrefab != currentPrefab)
        {
            if (carInstance != null)
            {
                Destroy(carInstance.gameObject);
            }

            GameObject instance = Instantiate(carPrefab) as GameObject;
            instance.name = carPrefab.name;
            instance.transform.parent = transform;
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            instance.SetActive(true);

            carInstance = instance.transform;
            currentPrefab = carPrefab;

            if (currentCubemap != null)
            {
                UpdateCubemap(currentCubemap);
            }
        }

        ChangeCarVinyl(vinyl);
    }

    public void ChangeCarBasedOnDriverState(DriverState driverState, bool forceNewInstance)
    {
        ChangeCar(driverState.CarPrefab, driverState.Vinyl, forceNewInstance);
    }

    public void ChangeCarVinyl(Texture2D vinyl)
    {
        Renderer body = BodyRenderer;
        if (body != null && vinyl != null)
        {
            body.material.mainTexture = vinyl;
        }
    }

    public void UpdateCubemap(Cubemap cubemap)
    {
        currentCubemap = cubemap;

        if (carInstance != null)
        {
            foreach (Renderer carRenderer in carInstance.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in carRenderer.materials)
                {
                    if (material != null)
                    {
                        material.SetTexture("_Cube", cubemap);
                    }
                }
            }
        }
    }

    public void UpdateShadowToZTest()
    {
        Transform shadow = transform.FindChild(shadowObjectName);
        if (shadow != null)
        {
            Renderer shadowRenderer = shadow.GetComponent<Renderer>();
            if (shadowRenderer != null && shadowRenderer.material != null)
            {
                shadowRenderer.material.renderQueue = shadowRenderQueue;
            }
        }
    }

    // The renderer that carries the vinyl: the Car's mesh renderer, or the first renderer of the model
    private Renderer BodyRenderer
    {
        get
        {
            if (carInstance == null)
            {
                return null;
            }

            Car car = carInstance.GetComponentInChildren<Car>();
            if (car != null && car.meshRenderer != null)
            {
                return car.meshRenderer;
            }

            Renderer[] renderers = carInstance.GetComponentsInChildren<Renderer>(true);
            return renderers.Length > 0 ? renderers[0] : null;
        }
    }
}
