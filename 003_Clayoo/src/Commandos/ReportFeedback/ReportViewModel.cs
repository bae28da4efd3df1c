/*
 * View model behind a feedback form that collects a subject, a description, a contact email and an
 * optional attachment, then mails them over SMTP. Property setters raise PropertyChanged so the
 * bound window refreshes, and the Cancel, Send and UploadFile commands drive the flow. Choosing a
 * file opens it into the shared _file stream, zipping it first when it exceeds the size limit. The
 * stream stays open until CancelWindow or the send completion releases it, and the zip copy is
 * deleted at that point if one was made.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using LocalizationGlobal.Localization;
using RhinoWindows.Input;
using Rhino.UI;
using Clayoo.Commandos.Options;
using Clayoo.Properties;
using IXVANOR.NetUtils;
using MessageBox = System.Windows.Forms.MessageBox;
using IXVANOR.UI;

namespace Clayoo.Commandos.ReportFeedback
{
	public class ReportViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// 26214400 bytes is 25 * 1024 * 1024. Files over this size are zipped, and the zip is
		/// rejected if it is still over.
		/// </summary>
		private const int _MAX_ATTACHMENT_SIZE = 26214400; //25MB
		private const int _MIN_DESCRIPTION_LENGTH = 3;
		private const int _MIN_SUBJECT_LENGTH = 1;
		/// <summary>
		/// True when _file is a zip created by CheckFileSize, which tells ReleaseFile to delete it
		/// after closing.
		/// </summary>
		private bool _unZip;
		private FileStream _file;

		private string
			_clayooMail = Properties.Settings.Default.ReportMail,
			_clayooPassword = Properties.Settings.Default.ReportPassword,
			_descriptionText = "",
			_email = string.Empty,
			_fileName = string.Empty,
			_subject = "",
			_fileUrl = string.Empty;

		public ReportViewModel()
		{
			// Prefills the contact field from the licensed user; the user can still edit it
			// through Email.
			_email = ((LicenseChecker)ClayooPlugIn.ThePlugIn.Licensing).User.Email;
		}

		public ICommand Cancel
		{
			get
			{
				return new DelegateCommand(CancelWindow);
			}
		}

		public string DescriptionText
		{
			get { return _descriptionText; }
			set
			{
				_descriptionText = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DescriptionText)));
			}
		}

		public string Email
		{
			get { return _email; }
			set
			{
				_email = value;

				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Email)));
			}
		}

		public string FileName
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
			}
		}

		public string FileUrl
		{
			get { return _fileUrl; }
			set
			{
				_fileUrl = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileUrl)));
			}
		}

		public ICommand Send
		{
			get
			{
				return new DelegateCommand(SendReport);
			}
		}

		public string Subject
		{
			get { return _subject; }
			set
			{
				_subject = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Subject)));
			}
		}

		public ICommand UploadFile
		{
			get
			{
				return new DelegateCommand(UploadReportFile);
			}
		}

		private MailMessage CreateMessage()
		{
			string subject = "Clayoo: " + Subject;

			string message = StringLookup.GetString(18806) + ClayooPlugIn.ThePlugIn.Version + ")";
			message += "\n\n" + Email + "\n\n";
			// Reads the licensed user's email again rather than the editable Email field, so the
			// message records both addresses.
			if (((LicenseChecker)ClayooPlugIn.ThePlugIn.Licensing).User.Email == string.Empty)
			{
				message += StringLookup.GetString(18857);
			}
			else
			{
				message += StringLookup.GetString(18896) + ((LicenseChecker)ClayooPlugIn.ThePlugIn.Licensing).User.Email;
			}
			message += "\n\n";
			message += DescriptionText;
			var mailMessage = new MailMessage(_clayooMail, _clayooMail, subject, message);
			// AttachmentFile yields null when no file is open, and the mail is then sent without
			// an attachment.
			var file = AttachmentFile();
			if (file != null)
				mailMessage.Attachments.Add(file);
			return mailMessage;
		}

		private void CancelWindow()
		{
			ReleaseFile();
			Finish();
		}

		private void ReleaseFile()
		{
			if (_file != null)
			{
				// The path is captured before Close because the field is cleared right after.
				string path = _file.Name;
				_file.Close();
				_file = null;
				if (_unZip)
				{
					File.Delete(path);
				}
			}
		}

		private void CheckFileSize(FileInfo fileInfo)
		{
			FileStream file = fileInfo.OpenRead();
			if (file.Length > _MAX_ATTACHMENT_SIZE)
			{
				file.Close();
				using (ZipArchive zip = ZipFile.Open(fileInfo.FullName + ".zip", ZipArchiveMode.Create))
				{
					// Zips the oversized file next to the original as name.zip, stored under its
					// full path as the entry name.
					zip.CreateEntryFromFile(fileInfo.FullName, fileInfo.FullName);
				}
				_file = new FileStream(fileInfo.FullName + ".zip", FileMode.Open);

				_unZip = true;
			}
			else
			{
				_unZip = false;
				_file = file;
			}

			// Only the zip branch can reach this, since the other branch already passed the limit;
			// an oversized zip is deleted and the selection is cleared.
			if (_file.Length > _MAX_ATTACHMENT_SIZE)
			{
				_file.Close();
				File.Delete(_file.Name);
				_file = null;
				MessageBox.Show(LocalizationGlobal.Localization.Localize.sThe_file_is_too_large, "Clayoo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				FileUrl = string.Empty;
				FileName = string.Empty;
			}
		}

		private Attachment AttachmentFile()
		{
			try
			{
				// Rewinds so the attachment reads the file from its start, whatever earlier reads
				// did.
				_file.Position = 0;
				return new Attachment(_file, _file.Name);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private void UploadReportFile()
		{
			FileUrl = SelectFile();
			FileName = Path.GetFileName(FileUrl);
			if (FileName != string.Empty)
			{
				// Releases any previous selection, closing its stream and deleting its zip, before
				// the new file is opened.
				ReleaseFile();
				CheckFileSize(new FileInfo(FileUrl));
			}
		}

		private void Finish()
		{
			// Hides the shared feedback window and drops the static reference to it.
			ClayooReportFeedback.FeedbackWindow.Hide();
			ClayooReportFeedback.FeedbackWindow = null;
		}

		private string SelectFile()
		{
			var dialog = new Rhino.UI.OpenFileDialog
			{
				MultiSelect = false
			};
			if (dialog.ShowDialog() != DialogResult.OK)
			{
				return $"{StringLookup.GetString(18945)}{string.Empty}";
			}
			return dialog.FileName;
		}

		private void Complete(object sender, AsyncCompletedEventArgs e)
		{
			// The attachment stream is closed only once sending has finished, because SendAsync
			// reads it after SendMail returns.
			ReleaseFile();

			string message = LocalizationGlobal.Localization.Localize.sReport_sent_successfully;
			if (e.Error != null)
			{
				message = e.Error.Message;
				if (e.Error.InnerException != null)
				{
					message += " - " + e.Error.InnerException.Message;
				}
			}

			MessageBox.Show(message, "Clayoo", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private void SendMail()
		{
			MailMessage message = CreateMessage();
			var server = new SmtpClient
			{
				Host = StringLookup.GetString(18951),
				Port = 587,
				EnableSsl = true,
				Timeout = 10000,
				DeliveryMethod = SmtpDeliveryMethod.Network,
				UseDefaultCredentials = false,
				Credentials = new NetworkCredential(_clayooMail, _clayooPassword)
			};

			server.SendCompleted += Complete;
			// SendAsync returns immediately, and Complete later reports either success or the
			// error together with its inner message.
			server.SendAsync(message, null);
		}

		private void SendReport()
		{
			// For example, a two-character description fails the minimum of 3, and an empty
			// subject fails the minimum of 1.
			if (DescriptionText.Length < _MIN_DESCRIPTION_LENGTH || Subject.Length < _MIN_SUBJECT_LENGTH)
			{
				MessageBox.Show(LocalizationGlobal.Localization.Localize.sFill_requested_fields, "Clayoo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			SendMail();
			// The window is hidden right after the send starts; the outcome appears afterwards in
			// Complete's message box.
			Finish();
		}
	}
}
