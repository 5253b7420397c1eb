// Stand-in for Xamarin.Essentials' device features on the phone stand-in: only the members the app
// calls. The clipboard keeps and prints what is copied, the mail composer prints the subject and
// the attached files, and the camera permission answers Granted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted,
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            Console.WriteLine("[clipboard] {0}", text);
            return Task.CompletedTask;
        }
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            // Only prints here; Xamarin.Essentials opens the device's mail composer.
            Console.WriteLine("[mail] subject: {0}", message.Subject);
            foreach (EmailAttachment attachment in message.Attachments)
                Console.WriteLine("[mail] attached: {0}", attachment.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            // Always Granted in this stub; Xamarin.Essentials reports the permission's actual
            // status on the device.
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
