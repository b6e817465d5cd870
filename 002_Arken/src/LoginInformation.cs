/// <summary>
/// The account the community map upload signs in to the FTP server with. No account ships with
/// the program: both come from config.cfg (UploadUsername, UploadPassword) and are empty when
/// unset, so the server refuses the upload.
/// </summary>
public static class LoginInformation
{
    public static string UploadUsername => ConfigFileManager.GetVariable("UploadUsername", "");

    public static string UploadPassword => ConfigFileManager.GetVariable("UploadPassword", "");
}
