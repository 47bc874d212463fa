/*
 * Builds a character portrait in the top-left corner of the screen as three stacked overlay
 * canvases: a back plate, a standing figure clipped to an inner window, and a frame on top. Build
 * loads the three sprites, works out the panel rectangle as screen fractions from the reference
 * resolution and the frame's aspect, then hands that rectangle to the layer builders, each of
 * which makes its own canvas through MakeCanvas. The sort orders 96, 97 and 99 keep the figure
 * between the back plate and the frame.
 */
using UnityEngine;
using UnityEngine.UI;
public class CharacterFrameUI : MonoBehaviour {
    public static CharacterFrameUI Instance { get; private set; }
    private static readonly Vector2 REF_RES=new Vector2(1920f,1080f);
    private const float PANEL_RIGHT=0.22f;
    private const float INNER_LEFT=0.12f;
    private const float INNER_RIGHT=0.88f;
    private const float INNER_BOTTOM=0.20f;
    private const float INNER_TOP=0.80f;
    private const float FRAME_NATIVE_ASPECT=0.70539033f;
    private const int SORT_BACK=96;
    private const int SORT_GIRL=97;
    private const int SORT_FRAME=99;
    private const string PATH_FRAME_BACK="ShootingTextures/UIVectors/CombatVectors/CharacterFrameBack";
    private const string PATH_FRAME="ShootingTextures/UIVectors/CombatVectors/CharacterFrame";
    private const string PATH_GIRL="ShootingTextures/GirlStanding";
    /// <summary>
    /// Keeps the first instance as the singleton and destroys the GameObject of any later copy.
    /// </summary>
    private void Awake(){ if(Instance==null){Instance=this;}else{Destroy(gameObject);} }
    private void Start(){
    }
    private void Build(){
        Sprite backSprite=LoadSprite(PATH_FRAME_BACK);
        Sprite frameSprite=LoadSprite(PATH_FRAME);
        Sprite girlSprite=LoadSprite(PATH_GIRL);
        // Width is 22% of 1920 = 422.4 reference pixels, so the height is 422.4 / 0.70539033 ≈
        // 598.8 pixels, which gives pyBottom ≈ 1 − 598.8/1080 ≈ 0.4455.
        float panelHeight=PANEL_RIGHT*REF_RES.x/FRAME_NATIVE_ASPECT;
        float pxLeft=0f;
        float pyBottom=1f-panelHeight/REF_RES.y;
        float pxRight=PANEL_RIGHT;
        float pyTop=1f;
        MakePanelLayer("CharFrameBackCanvas",SORT_BACK,pxLeft,pyBottom,pxRight,pyTop,backSprite,Color.white);
        // Only the figure is skipped when its sprite is missing; the back and frame layers are
        // built even when their sprites are null.
        if(girlSprite!=null){ MakeGirlLayer(pxLeft,pyBottom,pxRight,pyTop,girlSprite); }
        MakePanelLayer("CharFrameFrontCanvas",SORT_FRAME,pxLeft,pyBottom,pxRight,pyTop,frameSprite,Color.white);
    }
    private void MakePanelLayer(string canvasName,int sortOrder,float px0,float py0,float px1,float py1,Sprite sprite,Color tint){
        Canvas canvas=MakeCanvas(canvasName,sortOrder);
        GameObject imgGO=new GameObject("Img");
        imgGO.transform.SetParent(canvas.transform,false);
        Image img=imgGO.AddComponent<Image>();
        img.sprite=sprite;
        img.preserveAspect=false;
        img.raycastTarget=false;
        img.color=tint;
        RectTransform rt=imgGO.GetComponent<RectTransform>();
        // Anchors are fractions of the canvas, so the frame keeps its native proportions only on
        // screens with the 16:9 reference aspect.
        rt.anchorMin=new Vector2(px0,py0);
        rt.anchorMax=new Vector2(px1,py1);
        rt.offsetMin=Vector2.zero;
        rt.offsetMax=Vector2.zero;
    }
    private void MakeGirlLayer(float px0,float py0,float px1,float py1,Sprite girlSprite){
        float fw=px1-px0;
        float fh=py1-py0;
        // With the panel above, the window spans x 0.026–0.194 and y 0.556–0.889 of the screen.
        float ox0=px0+fw*INNER_LEFT;
        float ox1=px0+fw*INNER_RIGHT;
        float oy0=py0+fh*INNER_BOTTOM;
        float oy1=py0+fh*INNER_TOP;

        Canvas girlCanvas=MakeCanvas("CharGirlCanvas",SORT_GIRL);
        GameObject clip=new GameObject("GirlClip");
        clip.transform.SetParent(girlCanvas.transform,false);
        clip.AddComponent<RectMask2D>();
        RectTransform cRt=clip.GetComponent<RectTransform>();
        cRt.anchorMin=new Vector2(ox0,oy0);
        cRt.anchorMax=new Vector2(ox1,oy1);
        cRt.offsetMin=Vector2.zero;
        cRt.offsetMax=Vector2.zero;

        float sourceAspect=girlSprite.rect.width/girlSprite.rect.height;
        // Inner window size in reference pixels.
        float winW=(ox1-ox0)*REF_RES.x;
        float winH=(oy1-oy0)*REF_RES.y;
        // Height of the full-width figure relative to the window height; the figure is
        // pinned to the top and the mask clips whatever hangs below.
        float heightFrac=winW/sourceAspect/winH;

        GameObject girlGO=new GameObject("GirlStanding");
        girlGO.transform.SetParent(clip.transform,false);
        Image img=girlGO.AddComponent<Image>();
        img.sprite=girlSprite;
        img.preserveAspect=false;
        // The decorative figure never needs to receive pointer events.
        img.raycastTarget=false;
        img.color=Color.white;
        RectTransform rt=girlGO.GetComponent<RectTransform>();
        // Example: the window is about 321×359 reference pixels, so a sprite with aspect 0.5 gives
        // heightFrac ≈ 1.79 and anchorMin.y ≈ −0.79, placing most of the figure below the window,
        // where the mask clips it.
        rt.anchorMin=new Vector2(0f,1f-heightFrac);
        rt.anchorMax=new Vector2(1f,1f);
        rt.offsetMin=Vector2.zero;
        rt.offsetMax=Vector2.zero;
    }
    private Canvas MakeCanvas(string name,int sortOrder){
        GameObject go=new GameObject(name);
        go.transform.SetParent(transform);
        Canvas canvas=go.AddComponent<Canvas>();
        canvas.renderMode=RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder=sortOrder;
        var scaler=go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution=REF_RES;
        // A value of 0.5 weights width and height scaling equally when the screen aspect differs
        // from the reference.
        scaler.matchWidthOrHeight=0.5f;
        return canvas;
    }
    private static Sprite LoadSprite(string resourcePath){
        Sprite sprite=Resources.Load<Sprite>(resourcePath);
        if(sprite!=null)return sprite;
        // Takes the part after the last slash, for example "GirlStanding" from
        // "ShootingTextures/GirlStanding".
        string baseName=resourcePath.Contains("/")?resourcePath.Substring(resourcePath.LastIndexOf('/')+1):resourcePath;
        // This fallback covers textures sliced into several sprites, where the direct load fails
        // and the sub-sprites are named like base_0.
        Sprite[] allSprites=Resources.LoadAll<Sprite>(resourcePath);
        if(allSprites!=null){
            foreach(Sprite s in allSprites){
                if(s.name==baseName+"_0"||s.name==baseName)return s;
            }
        }
        Debug.LogWarning("[CharacterFrameUI] Sprite not found: Resources/"+resourcePath);
        return null;
    }
    /// <summary>
    /// Clears the singleton only if this object owns it, so destroying a duplicate leaves the live
    /// instance registered.
    /// </summary>
    private void OnDestroy(){ if(Instance==this)Instance=null; }
}
