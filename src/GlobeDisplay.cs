/*
 * Shows a textured globe by building a material from a shader and a planet texture, then drawing
 * it on a child quad. Start or Init builds it once; the material field being non-null marks a
 * finished build. Each frame, Update copies the public fields into shader properties, so inspector
 * or script changes take effect on the next frame. If the texture or shader can't be found,
 * nothing is built and Update does nothing.
 */
using UnityEngine;

public class GlobeDisplay : MonoBehaviour
{
    [Header("Planet Texture (equirectangular)")]
    [Tooltip("Drag any texture here. If empty, loads Earth from Resources.")]
    public Texture2D planetTexture;
    public float axialTilt = 0f;

    [Header("Globe Settings")]
    public float globeSize = 5f;
    public float rotationSpeed = 0.1f;
    
    [Header("Outline")]
    public Color outlineColor = new Color(0.1f, 0.3f, 0.7f, 1f);
    [Range(0f, 0.05f)]
    public float outlineWidth = 0.015f;

    [Header("Pixel Art Effects")]
    public bool pixelate = false;
    public bool colorReduce = false;
    public bool celShade = false;
    public bool hardEdge = false;
    public bool pointFilter = false;

    [Header("Shader Override")]
    [Tooltip("Leave empty for default GlobeShader. Set to e.g. 'Custom/BlackholeShader' for special effects.")]
    public string shaderOverride = "";

    [Header("Quad Aspect")]
    [Tooltip("Width/Height ratio. 1.0 = square, 2.0 = twice as wide.")]
    public float quadAspect = 1f;

    [Range(8, 128)]
    public int pixelResolution = 64;
    [Range(2, 32)]
    public int colorLevels = 8;

    Material mat;
    GameObject quad;

    [HideInInspector] public bool externalScaleControl = false;

    void OnDestroy()
    {
        // The runtime material is this globe's own.
        if (mat != null) Destroy(mat);
    }

    void Start()
    {
        CreateGlobe();
    }

    public void Init()
    {
        if (mat == null)
        {
            CreateGlobe();
        }
    }

    void CreateGlobe()
    {
        // Guards against a second quad when Init runs before Start, since both call this method.
        if (mat != null) return;

        // Load texture from Resources if not assigned
        if (planetTexture == null)
        {
            planetTexture = Resources.Load<Texture2D>("ShootingTextures/Earth");
            if (planetTexture == null)
            {
                Debug.LogError($"GlobeDisplay ({name}): No texture assigned and Earth fallback not found.");
                return;
            }
        }
        // This changes the wrap mode on the texture object itself, so any other user of the same
        // texture sees it too.
        planetTexture.wrapMode = TextureWrapMode.Repeat;

        // Find shader
        string resolvedShader = string.IsNullOrEmpty(shaderOverride) ? "Custom/GlobeShader" : shaderOverride;
        Shader globeShader = Shader.Find(resolvedShader);
        
        // Fallback: try Resources/Shaders/
        if (globeShader == null)
        {
            // Strips the prefix to try a Resources path, e.g. "Custom/GlobeShader" becomes
            // "Shaders/GlobeShader".
            string shaderName = resolvedShader.Replace("Custom/", "");
            globeShader = Resources.Load<Shader>($"Shaders/{shaderName}");
        }
        
        if (globeShader == null)
        {
            Debug.LogError($"GlobeDisplay ({name}): {resolvedShader} not found.");
            // Returning here leaves the material null, so Update skips its work and a later Init
            // retries the whole build.
            return;
        }
        mat = new Material(globeShader);
        mat.SetTexture("_MainTex", planetTexture);

        // Create quad to display the globe
        quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        quad.name = "GlobeQuad";
        quad.transform.SetParent(transform, false);
        quad.transform.localPosition = Vector3.zero;
        // Width is scaled by the aspect, e.g. globeSize 5 and quadAspect 2 give a 10 by 5 quad.
        quad.transform.localScale = new Vector3(globeSize * quadAspect, globeSize, 1f);

        // Remove the primitive's default collider
        var col = quad.GetComponent<Collider>();
        if (col != null) Destroy(col);

        // The quad renders with this globe's own material, which OnDestroy releases.
        quad.GetComponent<MeshRenderer>().material = mat;

        ApplySettings();
    }

    void Update()
    {
        if (mat == null) return;
        ApplySettings();
    }

    void ApplySettings()
    {
        // When externalScaleControl is set, other code owns the quad's scale; otherwise the scale
        // is reset here every frame.
        if (quad != null && !externalScaleControl)
            quad.transform.localScale = new Vector3(globeSize * quadAspect, globeSize, 1f);
        mat.SetFloat("_RotationSpeed", rotationSpeed);
        mat.SetFloat("_Tilt", axialTilt);
        mat.SetFloat("_Aspect", quadAspect);
        mat.SetColor("_OutlineColor", outlineColor);
        mat.SetFloat("_OutlineWidth", outlineWidth);
        // The effect toggles are sent as floats, 1 for on and 0 for off.
        mat.SetFloat("_Pixelate", pixelate ? 1f : 0f);
        mat.SetFloat("_PixelRes", pixelResolution);
        mat.SetFloat("_ColorReduce", colorReduce ? 1f : 0f);
        mat.SetFloat("_ColorLevels", colorLevels);
        mat.SetFloat("_CelShade", celShade ? 1f : 0f);
        mat.SetFloat("_HardEdge", hardEdge ? 1f : 0f);
        mat.SetFloat("_PointFilter", pointFilter ? 1f : 0f);
    }

    /// <summary>Returns the globe's Material.</summary>
    public Material GetMaterial()
    {
        // Returns null until the build succeeds, or if it failed.
        return mat;
    }

    /// <summary>Swap the globe texture at runtime (e.g. for magnification overlays).</summary>
    public void SetTexture(Texture2D newTexture)
    {
        // A null texture is ignored. If the build hasn't run yet, the stored texture is used when
        // it does, because the build only falls back to Earth when no texture is set.
        if (newTexture == null) return;
        planetTexture = newTexture;
        planetTexture.wrapMode = TextureWrapMode.Repeat;
        if (mat != null)
        {
            mat.SetTexture("_MainTex", planetTexture);
        }
    }
}
