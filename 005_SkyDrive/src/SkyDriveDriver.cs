/*
 * Client for one document in the signed-in account, built on SkyNet.Client. StartAuthentication
 * shows the sign-in dialog on the calling thread, then exchanges the code on a thread-pool thread,
 * saves the refresh token and raises AuthenticationCompleted there. Later sessions call Prepare
 * first: it rebuilds the client from the stored token, refreshes the access token near expiry and
 * caches the folder id that writes go to. File operations turn failures into exceptions whose
 * message is AUTHENTICATION_ERROR or UNKNOWN_ERROR.
 */
using System;
using System.Web;
using System.Threading;
using System.Windows;
using SkyNet.Client;
using SkyNet.Model;

namespace SkyDrive
{
  public class SkyDriveDriver
  {
    const string AUTHENTICATION_ERROR="AUTHENTICATION_ERROR";
    const string UNKNOWN_ERROR="UNKNOWN_ERROR";

    const string CLIENT_ID="YOUR_CLIENT_ID";
    const string CLIENT_SECRET="YOUR_CLIENT_SECRET";
    const string CALLBACK_URL="https://login.live.com/oauth20_desktop.srf";
    const string STORAGE_NAME="SkyDrive";
    const string STORAGE_KEY="YOUR_STORAGE_KEY";
    const string CONTENT_TYPE="application/octet-stream";

    public event Action<bool> AuthenticationCompleted;

    static readonly Scope[] SCOPES=new[]{Scope.BasicRead, Scope.OfflineAccess, Scope.Read, Scope.CreateFiles};

    private SkyNet.Client.Client _client;
    private string _homeFolderId;
    /// <summary>
    /// MinValue makes the first Prepare always refresh.
    /// </summary>
    private DateTime _tokenExpiresAt=DateTime.MinValue;

    public bool StartAuthentication()
    {
      Diagnostics2.Func();
      try
      {
        _client=new SkyNet.Client.Client(CLIENT_ID, CLIENT_SECRET, CALLBACK_URL, null, null);
        var url=_client.GetAuthorizationRequestUrl(SCOPES);
        var dialog=new SignInDialog();
        dialog.SigInUrl=url;
        dialog.CallbackUrl=CALLBACK_URL;
        if (dialog.ShowDialog()==true)
        {
          // True only means a code was obtained; the outcome of the exchange arrives later through
          // AuthenticationCompleted, raised on a pool thread.
          ThreadPool.QueueUserWorkItem(obj => CompleteAuthentication(dialog.AuthorizationCode));
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        Diagnostics2.Error(ex);
        return false;
      }
    }

    private void CompleteAuthentication(string code)
    {
      Diagnostics2.Func();
      try
      {
        var token=_client.GetAccessToken(code);
        if (!String.IsNullOrEmpty(token.Refresh_Token))
        {
          AuthStorageUtils.SaveTokens(STORAGE_NAME, STORAGE_KEY, new[]{token.Refresh_Token});
          // For example, an Expires_In of 3600 sets expiry one hour from now.
          _tokenExpiresAt=DateTime.Now.AddSeconds(token.Expires_In);
          _homeFolderId=_client.Get().Id;
          NotifyAuthenticationCompleted(true);
        }
        else
          NotifyAuthenticationCompleted(false);
      }
      catch (Exception ex)
      {
        Diagnostics2.Error(ex);
        NotifyAuthenticationCompleted(false);
      }
    }

    public void Reset()
    {
      Diagnostics2.Func();
      // Only the stored token is deleted; the existing client and expiry stay in use until this
      // driver is recreated.
      AuthStorageUtils.DeleteTokens(STORAGE_NAME);
    }

    public string GetAccountName()
    {
      Diagnostics2.Func();
      try
      {
        var root=_client.Get("me");
        return root.Name;
      }
      catch (Exception ex)
      {
        Diagnostics2.Error(ex);
      }
      // Failures here give null and are not rethrown, unlike the file methods.
      return null;
    }

    public void Prepare()
    {
      Diagnostics2.Func();
      if (_client==null)
      {
        var tokens=AuthStorageUtils.LoadTokens(STORAGE_NAME, STORAGE_KEY);
        if (tokens==null || tokens.Length==0)
          throw new Exception(AUTHENTICATION_ERROR, new Exception("Failed to load tokens"));
        _client=new SkyNet.Client.Client(CLIENT_ID, CLIENT_SECRET, CALLBACK_URL, null, tokens[0]);
      }

      try
      {
        // Refreshes within five minutes of expiry: with expiry at 10:00, a call at 9:56 refreshes
        // and one at 9:54 does not.
        if (DateTime.Now.AddMinutes(5)>_tokenExpiresAt)
        {
          var token=_client.RefreshAccessToken();
          _tokenExpiresAt=DateTime.Now.AddSeconds(token.Expires_In);
          _homeFolderId=_client.Get().Id;
        }
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
    }

    private string GetRemoteFileName(string fileName)
    {
      // For example, "notes" becomes "notes.doc".
      return fileName+".doc";
    }

    public string GetFileRevision(string fileName)
    {
      Diagnostics2.Func(fileName);
      try
      {
        var file=GetFile(fileName);
        if (file!=null)
          return file.Updated_Time;
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
      return null;
    }

    private File GetFile(string fileName)
    {
      Diagnostics2.Func(fileName);
      // Scans the listing for an exact name match; the first match wins, and null means no such
      // file.
      var resources=_client.GetContents();
      if (resources!=null)
      {
        foreach (var resource in resources)
        {
          if (resource.Name==GetRemoteFileName(fileName))
            return resource;
        }
      }
      return null;
    }

    public byte[] DownloadFile(string fileName)
    {
      Diagnostics2.Func(fileName);
      try
      {
        var file=GetFile(fileName);
        // A missing or empty file gives null; the read ends at Size-1, the last byte index.
        if (file!=null && file.Size>0)
          return _client.Read(file.Id, 0, file.Size-1);
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
      return null;
    }

    public string UploadFile(string fileName, byte[] data, string revision)
    {
      Diagnostics2.Func(fileName);
      try
      {
        var file=GetFile(fileName);
        // The upload is refused when the remote file changed since the caller's revision. A
        // missing remote file is written whatever the revision, and the mismatch exception is
        // rethrown as UNKNOWN_ERROR.
        if (file!=null && file.Updated_Time!=revision)
          throw new Exception("Revisions do not match");
        _client.Write(_homeFolderId, data, GetRemoteFileName(fileName), CONTENT_TYPE);
        // If this nested lookup fails, its exception is wrapped a second time by the catch below.
        return GetFileRevision(fileName);
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
      return null;
    }

    public string OverwriteFile(string fileName, byte[] data)
    {
      Diagnostics2.Func(fileName);
      try
      {
        // Writes without any revision check, replacing whatever is there.
        _client.Write(_homeFolderId, data, GetRemoteFileName(fileName), CONTENT_TYPE);
        return GetFileRevision(fileName);
      }
      catch (Exception ex)
      {
        HandleException(ex);
      }
      return null;
    }

    private void HandleException(Exception ex)
    {
      Diagnostics2.Func();
      Diagnostics2.Error(ex);
      // Only HTTP 401 maps to AUTHENTICATION_ERROR, and every other error maps to UNKNOWN_ERROR.
      // This method always throws, so callers reach their trailing return null only when the try
      // block finishes without returning.
      if (ex is HttpException)
      {
        var http=(HttpException)ex;
        if (http.GetHttpCode()==401)
          throw new Exception(AUTHENTICATION_ERROR, ex);
      }
      throw new Exception(UNKNOWN_ERROR, ex);
    }

    private void NotifyAuthenticationCompleted(bool success)
    {
      Diagnostics2.Func(success);
      if (AuthenticationCompleted!=null)
        AuthenticationCompleted(success);
    }
  }
}
