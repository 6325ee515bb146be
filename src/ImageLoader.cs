/*
 * At Start, reads a TextAsset of encoded image bytes and decodes it into a new texture and sprite
 * for the Image on the same object. The flags choose the source: an asset bundle path, or else the
 * cached VResources loader versus plain Resources, each either under JPG/ or at the bare name.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Usage:
/// - Componentize el Image UI con este script.
/// - Agregue el nombre del archivo JPG en "fileName" (sin la extensión .JPG)
/// - El archivo JPG debe hallarse en la carpeta Resources/JPG
/// </summary>

public class ImageLoader : MonoBehaviour {
	[Tooltip("Nombre del archivo JPG / PNG (sin .bytes")]
	public string fileName;

	[Header("Carga desde los assets bundles?")]
	public bool loadFromAssetsBundles;
	[Header("o desde la carpeta Resources/JPG?")]
	public bool loadFromFolderJPG = true;

	public bool cacheLoad = true;

	private void Start()
	{
		LoadImage();
	}

	private void LoadImage()
	{
		if (string.IsNullOrEmpty(fileName))
			return;

		Image image = GetComponent<Image>();
		if (image == null)
			return;

		TextAsset textAsset = null;

		if (loadFromAssetsBundles){
			textAsset = VResources.Load<TextAsset>(Core.Constants.ASSET_DOWNLOAD_PATH + "/" + fileName);
		}else{
			if (cacheLoad){
				if (loadFromFolderJPG)
					textAsset = VResources.Load<TextAsset>("JPG/" + fileName);
				else
					textAsset = VResources.Load<TextAsset>(fileName);
			}else{
				if (loadFromFolderJPG)
					textAsset = UnityEngine.Resources.Load<TextAsset>("JPG/" + fileName);
				else
					textAsset = UnityEngine.Resources.Load<TextAsset>(fileName);	
			}
		}

		// A missing asset logs a warning and shows the missing icon instead.
		if (textAsset == null)
		{
			Debug.LogWarning("<b>ImageLoader : " + fileName + "</b>\nFile not found!");
			image.sprite = Resources.Load<Sprite>("Icons/missing.icon");
			return;
		}

		// The 4x4 size is only a starting size; LoadImage resizes the texture to the decoded
		// image.
		Texture2D texture = new Texture2D(4, 4, TextureFormat.BGRA32, false, true);
		texture.LoadImage(textAsset.bytes, true);

		// Pivot (0,0) puts the sprite's origin at its bottom-left corner.
		image.sprite = Sprite.Create(
			texture,
			new Rect(0, 0, texture.width, texture.height),
			new Vector2(0, 0)
		);

		texture = null;
		textAsset = null;
	}

	public void SetImageFilename(string fileName, bool forceReload = false)
	{
		this.fileName = fileName;
		// Without forceReload the new name is only stored and is read by the next LoadImage call,
		// such as the one in Start.
		if (forceReload)
			LoadImage();
	}
}
