/*
 * Loads and saves an UploadImageList as JSON at its Path, retrying each file and serialization
 * step up to REPEAT_NUM times. Read falls back to CreateUploadListFile whenever the file is
 * missing or cannot be read or parsed, so a bad file is replaced by an empty list. When the file
 * cannot be created or written, a JSON status message is written to the console and
 * Application.Exit is called. ResponseAndGetResult sends an HttpWebRequest and returns the
 * response body and cookies, returning an empty string for most failures.
 */
using CommonLibrary;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using WinFormsLibrary.NaverEdior2.Image;

namespace WinFormsLibrary.NaverEdior2.Image
{
    public static class uploadImageListExt
    {
		/// <summary>
		/// Deletes any existing file and writes a fresh empty list. It returns false if the delete
		/// never succeeds or the write fails, and the out parameter then holds a new empty list.
		/// </summary>
		private static bool CreateUploadListFile(out UploadImageList uploadImageList)
		{
			uploadImageList = new UploadImageList();
			var path = uploadImageList.Path;

			if (File.Exists(path) == true)
			{
				for (int i = 0; i < UploadImageList.REPEAT_NUM; ++i)
				{
					try
					{
						File.Delete(path);
						break;
					}
					catch (IOException ioEx)
					{
						// IO Error
					}
					catch (Exception ex)
					{
					}
					// Reached only after the last failed delete attempt, with i == 19 when
					// REPEAT_NUM is 20.
					if (i == UploadImageList.REPEAT_NUM - 1)
					{
						uploadImageList = new UploadImageList();    // 엔터티 재할당
						return false;
					}
				}
			}

			if (TrySerializeObjectAndWrite(path, uploadImageList))
				return true;
			else
				return false;
		}
		/// <summary>
		/// Copies only Images, because the constructor computes the same Path for every instance.
		/// </summary>
		private static void SetProperty(this UploadImageList uploadImageList, UploadImageList tempUploadImageList)
		{
            uploadImageList.Images = tempUploadImageList.Images;
		}

		

		public static void Read(this UploadImageList uploadImageList)
		{
			var path = uploadImageList.Path;
            if (File.Exists(path) == false)
			{
				//파일이 존재하지 않을 때.
				if (CreateUploadListFile(out UploadImageList tmp) == false)
				{
					Console.Write("{ \"status\": 400, \"msg\": \"fail create setting file error 2\" }");
					Application.Exit();
					return;
				}
				else
				{
					uploadImageList.SetProperty(tmp);
					return;
				}
			}
            // An unreadable file, an empty file or invalid JSON all lead here, and the file is
            // then overwritten with an empty list, discarding its previous content.
            if (TryReadAndDeserializeObject<UploadImageList>(path, out UploadImageList tempUploadImageList) == false)
            {
                if (CreateUploadListFile(out tempUploadImageList) == false)
                {
                    Console.Write("{ \"status\": 400, \"msg\": \"fail create setting file error\" }");
                    Application.Exit();
                    return;
                }
                else
                {
                    uploadImageList.SetProperty(tempUploadImageList);
                    return;
                }
            }
            else
            {
                // A file holding the JSON literal null deserializes to null, and the caller's list
                // is left as it was.
                if(tempUploadImageList == null)
				{
					return;
				}
                uploadImageList.SetProperty(tempUploadImageList);
                return;
            }
		}
		public static void Write(this UploadImageList uploadImageList)
		{
			var path = uploadImageList.Path;
			if (TrySerializeObjectAndWrite(path, uploadImageList) == false)
			{
				Console.Write("{ \"status\": 400, \"msg\": \"fail write setting file error\" }");
				Application.Exit();
				return;
			}
		}
		/// <summary>
		/// Returns false without touching the file if serialization fails. Any exception from the
		/// write starts another attempt.
		/// </summary>
		public static bool TrySerializeObjectAndWrite(string path, object json)
		{
			if(TrySerializeObject(json, out string jsonText))
			{
				for (int i = 0; i < UploadImageList.REPEAT_NUM; ++i)
				{
					try
					{
						File.WriteAllText(path, jsonText);
					}
					catch (Exception ex)
					{
						continue;
					}
					return true;
				}
				return false;
			}
			return false;
		}
		public static bool TrySerializeObject(object json, out string jsonText)
		{
			for (int i = 0;  i < UploadImageList.REPEAT_NUM; ++i)
			{
				try
				{
					jsonText = JsonConvert.SerializeObject(json);
				}
				catch (Exception ex)
				{
					continue;
				}
				return true;
			}
			jsonText = string.Empty;
			return false;
		}
		public static bool TryReadAndDeserializeObject<T>(string path, out T json)
		{
			json = default(T);
			for (int i = 0; i < UploadImageList.REPEAT_NUM; ++i)
            {
                string jsonText;
                try
                {
					jsonText = File.ReadAllText(path);
					// An empty file or a failed parse returns at once without retrying. Only
					// exceptions from ReadAllText lead to another attempt, because
					// TryDeserializeObject catches its own exceptions.
					if (jsonText == string.Empty)
					{
						return false;
					}
                    if (TryDeserializeObject<T>(jsonText, out json))
                    {
						return true;
                    }
					return false;
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            json = default(T);
			return false;
		}
		public static bool TryDeserializeObject<T>(string jsonText, out T json)
		{
			for (int i = 0; i < UploadImageList.REPEAT_NUM; ++i)
			{
				try
				{
					json = JsonConvert.DeserializeObject<T>(jsonText);
				}
				catch (Exception ex)
				{
					continue;
				}
				return true;
			}
			json = default(T);
			return false;
		}
		public static string ResponseAndGetResult(this
	   HttpWebRequest req, Encoding encoding, out CookieContainer resCookieContainer, string reqData = "")
		{
			HttpWebResponse res;

			// The POST body is always encoded as UTF-8; the encoding parameter applies only to
			// reading the response.
			if (req.Method == "POST")
			{
				byte[] bytes = Encoding.UTF8.GetBytes(reqData);
				using (Stream reqStream = req.GetRequestStream())
				{
					reqStream.Write(bytes, 0, bytes.Length);
				}
			}

			res = null;
			try
			{
				res = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException wx)
			{
				// A failure with no response, such as a name-resolution error or a timeout, yields
				// an empty string and an empty cookie container.
				if (wx.Response == null)
				{
					resCookieContainer = new CookieContainer();
					return string.Empty;
				}

				// When the exception message mentions 404, 500 or 403, the error response is still
				// read, so its body and cookies are returned. Every other message returns an empty
				// result.
				if (wx.Message.Contains("404"))
				{
					res = (HttpWebResponse)wx.Response;
				}
				else if (wx.Message.Contains("500"))
				{
					res = (HttpWebResponse)wx.Response;
				}
				else if (wx.Message.Contains("403"))
				{
					res = (HttpWebResponse)wx.Response;
				}
				else if (wx.Message.Contains("연결이 끊어졌습니다"))
				{
					resCookieContainer = new CookieContainer();
					return string.Empty;
				}
				else
				{
					resCookieContainer = new CookieContainer();
					return string.Empty;
				}
			}
			catch (IOException ex)
			{
				// Asks the application to exit but still returns an empty string, so the caller
				// goes on running until the exit takes effect.
				Console.Write("{ \"status\": 400, \"msg\": \"fail network error\" }");
				Application.Exit();
				resCookieContainer = new CookieContainer();
				return string.Empty;
			}

			// The returned container holds only the cookies of this response, and the body is
			// decoded with the encoding the caller passed in.
			resCookieContainer = new CookieContainer();
			resCookieContainer.Add(res.Cookies);
			
			string result;
			using (res)
			{
				result = new StreamReader(res.GetResponseStream(), encoding).ReadToEnd();
			}
			req.Abort();

			return result;
		}
	}
}
