/*
 * Holds a sprite made of an optional base image and an optional overlay image, each set by file
 * path and later turned into a mesh for a Direct3D device. CreateResources must run after the
 * paths, scale, color key and position are set, because it bakes them into the layers and the
 * translation matrix. Draw then applies that translation under the parent matrix.
 */
using System.IO;
using System;
namespace Sprites{public class ImageSprite:System.IDisposable{protected m.ShapeMesh BaseLayer,OverlayLayer;
protected float ScaleFactor=0f;protected System.Drawing.Point Tiling=new System.Drawing.Point(1,1);
protected string BasePath=null,OverlayPath=null;protected float[] ChannelAlpha=new float[]{.0f};
protected System.Drawing.Point Origin=new System.Drawing.Point(0,0);
protected System.Drawing.Rectangle DrawBounds=new System.Drawing.Rectangle(0,0,1,1);protected int ColorKey=0;
protected System.Drawing.Color Tint=System.Drawing.Color.White;
protected int DepthLevel=0;protected Microsoft.DirectX.Matrix Transform=Microsoft.DirectX.Matrix.Identity;
public System.Drawing.Color TintColor{get{return Tint;}set{Tint=value;}}public void SetColorKey(System.Drawing.Color color){ColorKey=color.ToArgb();}
public float Scale{get{return ScaleFactor;}set{ScaleFactor=value;}}public virtual bool LoadBaseImage(string path){
// A missing file returns false and changes nothing; otherwise only the bounds' width and height
// change, so the position is kept.
if(!File.Exists(path))return false;BasePath=path;System.Drawing.Image image=System.Drawing.Image.FromFile(path);try{DrawBounds.Width=image.Width;DrawBounds.Height=image.Height;
}finally{if(image!=null)image.Dispose();}return true;}public virtual bool LoadOverlayImage(string path){
if(!File.Exists(path))return false;OverlayPath=path;return true;}
public float[] Alphas{get{return ChannelAlpha;}set{ChannelAlpha=value;}}public int Depth{get{return DepthLevel;}set{DepthLevel=value;}}
/// <summary>
/// Y is negated, so position (10, 20) gives bounds X 10, Y -20.
/// </summary>
public virtual void SetPosition(System.Drawing.Point position){DrawBounds.X=position.X;DrawBounds.Y=-position.Y;}
public virtual System.Drawing.Rectangle Bounds{get{return DrawBounds;}set{DrawBounds=value;}}public virtual void CreateResources(Microsoft.DirectX.Direct3D.Device device){
Transform=Microsoft.DirectX.Matrix.Translation(DrawBounds.X,DrawBounds.Y,0f);
// The old layers are disposed before being replaced. A null path gives a null layer, which Draw
// skips.
Dispose();BaseLayer=CreateLayer(device,BasePath,ScaleFactor);OverlayLayer=CreateLayer(device,OverlayPath,ScaleFactor);}
/// <summary>
/// Returns early when no overlay path is set, even though the call goes to the base layer.
/// </summary>
public virtual void SetOpacity(float opacity){if(OverlayPath==null)return;BaseLayer.mg((int)(255f*opacity));}
protected virtual m.ShapeMesh CreateLayer(Microsoft.DirectX.Direct3D.Device device,string path,float scale){
if(path==null)return null;return m.ShapeMesh.mj(device,GetImageRectangle(path),scale,path,ColorKey);}
/// <summary>
/// Height is negative, so a 64x32 image gives (0, 0, 64, -32).
/// </summary>
protected virtual System.Drawing.RectangleF GetImageRectangle(string path){System.Drawing.RectangleF rectangle;using(System.Drawing.Image image=System.Drawing.Image.FromFile(path)){rectangle=new System.Drawing.RectangleF(0f,0f,image.Width,-image.Height);}return rectangle;}
public virtual void Draw(m.RenderContext context,Microsoft.DirectX.Matrix parent){context.ccz.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World,Transform*parent);if(OverlayLayer!=null)OverlayLayer.ml(context);if(BaseLayer!=null){BaseLayer.ml(context);BaseLayer.ml(context,true);}}
/// <summary>
/// The fields are not cleared, so the layers stay referenced after disposal.
/// </summary>
public void Dispose(){if(BaseLayer!=null)BaseLayer.Dispose();if(OverlayLayer!=null)OverlayLayer.Dispose();}}}
