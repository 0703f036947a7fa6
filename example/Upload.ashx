<%@ WebHandler Language="C#" Class="Upload" %>
using System.Web;
using TORLANEX.ImageOptimizer.NET;

/// <summary>
/// Takes the image uploaded in a form post and answers with it optimized as JPEG.
/// </summary>
public class Upload : IHttpHandler
{
	public bool IsReusable
	{
		get { return true; }
	}

	public void ProcessRequest(HttpContext context)
	{
		byte[] jpeg = new ImageOptimizer(800, 800, 80).Optimize(context.Request.Files[0]);
		if (jpeg.Length == 0)
		{
			context.Response.ContentType = "text/plain";
			context.Response.Write("The upload is empty.\n");
			return;
		}
		context.Response.ContentType = "image/jpeg";
		context.Response.BinaryWrite(jpeg);
	}
}
