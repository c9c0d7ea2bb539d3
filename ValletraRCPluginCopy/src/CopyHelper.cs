/*
 * Turns a copy task's failure code into what the user sees. Each helper clears the task UI's
 * ErrorData, picks a localized message and a button set for that code, and then sets the UI's
 * TaskState to drive the next step. ShowStartupError handles codes reported before the task starts
 * and ends in either the Retry or the Error state. ShowErrorInfo handles failures after writing
 * has begun and, apart from one case, ends in Stopped. Message text comes from the UI element's
 * WPF resources or from DiscTaskHelper string loading, and codes with no case fall back to a
 * generic retry message with the enum name appended.
 */
using System;

using System.Text;
using System.Windows;

using RCEngineLib;
using Valletra.RCPlugin.RcBurnSupport;
using Valletra.WPF.Windows;
using PelvaNia.Framework;

namespace Valletra.RCPlugin.Copy
{
   class CopyHelper
    {
        #region Public Methods
        //*************************************************************************
        // ShowStartupError
        // Show the user on the task error if the error ocurred before the task was started
        //
        //  Error -  error code
        //  CopyUI -  User Interface
        //  discTask -  current task
        //  
        //*************************************************************************
        public static void ShowStartupError(ProjectResultType error, RcTaskUI copyUI, DiscTaskPx discTask)
        {
            // Clearing first matters because some cases, such as kePR_SourceDiscSize, set nothing,
            // so text or buttons from an earlier error would otherwise still be shown.
            copyUI.ErrorData.Reset();
            bool ejectMedia = false;
            // Only the disc-size and drive-speed cases turn this off; every other code leads to
            // the Retry state set at the end.
            bool allowRetry = true;

            switch (error)
            {
                case ProjectResultType.kePR_SourceDiscCantCopy:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        // TryFindResource yields null for a missing key, which leaves the text
                        // null; the cases that use FindResource instead throw when their key is
                        // missing.
                        copyUI.ErrorData.Text = (String)copyUI.TryFindResource("Copy_ErrSourceCantCopy");
                        break;
                    }
                case ProjectResultType.kePR_SCMSSourceDisc:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (String)copyUI.TryFindResource("Copy_ErrSCMSSource");
                        break;
                    }
                case ProjectResultType.kePR_SourceDiscDVDReaderCantCopy:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (String)copyUI.TryFindResource("Copy_DVDReaderCantCopy");
                        break;
                    }
                case ProjectResultType.kePR_Image_NotSupported_DVD:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (String)copyUI.FindResource("Copy_NoDVDSupport");
                        break;
                    }
                case ProjectResultType.kePR_Image_NotSupported_DVD9:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (String)copyUI.FindResource("Copy_NoDVD9Support");
                        break;
                    }
                case ProjectResultType.kePR_Image_NotValid_BD:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (String)copyUI.FindResource("Copy_NoBDSupport");
                        break;
                    }
                case ProjectResultType.kePR_Image_NotValid_DVD_or_DVD9:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (String)copyUI.FindResource("Copy_NoCDSupport");
                        break;
                    }
                case ProjectResultType.kePR_Image_NotValid_ISO:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (string)copyUI.TryFindResource("Copy_ErrImgISO");
                        break;
                    }
                case ProjectResultType.kePR_Image_NotValid_FAT32:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (String)copyUI.TryFindResource("Copy_ErrImgFat32");
                        break;
                    }
                // These two codes leave ErrorData as Reset left it and only move the task to the
                // Error state, so no retry is offered for them.
                case ProjectResultType.kePR_SourceDiscSize:
                case ProjectResultType.kePR_DriveNotFastEnough:
                    {
                        allowRetry = false;
                        break;
                    }
                case ProjectResultType.kePR_ProjectImageSizeMismatch:
                case ProjectResultType.kePR_DestinationDiscSize:
                    {
                        // YESNO lets the user decide whether to go on; a size mismatch between the
                        // project image and the destination gets the same message as a destination
                        // that is too small.
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.YESNO;
                        copyUI.ErrorData.Text = (String)copyUI.FindResource("Copy_ErrDestSize");
                        break;
                    }
                case ProjectResultType.kePR_SourceImageNotValid:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (string)copyUI.FindResource("Copy_ImageNotValid");
                        break;
                    }
                case ProjectResultType.kePR_DriveBusy:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.YESNO;
                        // The drive-busy text is built for this task by DiscTaskHelper rather than
                        // read from resources.
                        copyUI.ErrorData.Text = DiscTaskHelper.CreateDriveBusyString(discTask);
                        break;
                    }
                case ProjectResultType.kePR_IncompatibleMediaTypes:
                    {
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        copyUI.ErrorData.Text = (string)copyUI.FindResource("Copy_IncompatibleMediaTypes"); ;
                        break;
                    }
                case ProjectResultType.kePR_NoTargetImageSelected:
                    {
                        // Retry_Close offers a retry when no target image has been chosen yet.
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.Retry_Close;
                        copyUI.ErrorData.Text = (string)copyUI.TryFindResource("Copy_NoImageSelected");
                        break;
                    }
                case ProjectResultType.kePR_TargetDiscRemoved:
                case ProjectResultType.kePR_NoDriveDetected:
                    {
                        // A removed target disc is reported with the same no-drive message as a
                        // missing drive.
                        copyUI.ErrorData.Text = DiscTaskHelper.LoadString("RcsNoDriveDetected");
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                        break;
                    }
                default:
                    {
                        // For example, kePR_WriteConstant_poor_media has no case here and yields
                        // the retry text, a blank line, then "kePR_WriteConstant_poor_media";
                        // kePR_Normal yields the retry text alone.
                        StringBuilder sb = new StringBuilder();
                        sb.Append(DiscTaskHelper.LoadString("RcsErrWriteErrorRetry"));
                        if (error != ProjectResultType.kePR_Normal)
                        {
                            sb.AppendLine();
                            sb.AppendLine();
                            sb.Append(error.ToString());
                        }
                        copyUI.ErrorData.Text = sb.ToString();
                        copyUI.ErrorData.ErrorButtons = ErrorButtons.YESNO;
                        // In this method ShowAdvanced is set only on this fallback path.
                        copyUI.ErrorData.ShowAdvanced = true;
                    }
                    break;
            }

            if (ejectMedia)
            {
                discTask.drive.Eject(false);
            }

            // Every code except the two size and speed ones returns the task to Retry, so the user
            // can try again after reading the message.
            if (allowRetry)
            {
                copyUI.TaskState = TaskState.Retry;
            }
            else
            {
                copyUI.TaskState = TaskState.Error;
            }
        }


        //*************************************************************************
        // ShowErrorInfo
        // Show the user on the task error if the error ocurred after burn started
        //
        //  Error - Error info
        //  CopyUI -  User Interface
        //  discTask -  current task
        //  
        //*************************************************************************
        public static void ShowErrorInfo(TaskErrorPx Error, RcTaskUI copyUI, DiscTaskPx discTask)
        {
            // As in ShowStartupError, Reset clears any previous message, because the DVD-RW case
            // below sets no text or buttons of its own.
            copyUI.ErrorData.Reset();
            // Becomes true only after the user formats the disc successfully; it keeps TaskState
            // from being forced to Stopped at the end.
            bool keepError = false;

            // Any failure during the write-verify phase shows the verify message whatever the
            // code, and the buttons stay as Reset left them.
            if (discTask.CurrentPhase == StartDiscTaskType.kDiscWriteVerify)
            {
                copyUI.ErrorData.Text = (String)copyUI.FindResource("Copy_ErrVerify");
            }
            else
            {
                switch (Error.Error)
                {
                    // Poor media offers YESNO with the advanced details, matching the generic
                    // fallback's buttons but with its own message.
                    case ProjectResultType.kePR_WriteConstant_poor_media:
                        {
                            copyUI.ErrorData.Text = (String)copyUI.FindResource("RcsErrorBUR");
                            copyUI.ErrorData.ErrorButtons = ErrorButtons.YESNO;
                            copyUI.ErrorData.ShowAdvanced = true;
                            break;
                        }
                    case ProjectResultType.kePR_NOPOWER:
                        {
                            // NOPOWER is a known false error from IBM drives
                            copyUI.ErrorData.Text = (String)copyUI.FindResource("RcsErrorNoPowerIBM");
                            copyUI.ErrorData.ErrorButtons = ErrorButtons.OK;
                            copyUI.ErrorData.ShowAdvanced = false;
                            break;
                        }
                    // No ErrorData text is set in this case; the user is asked directly in a
                    // message box and, on Yes, a modal format dialog runs for the task's drive.
                    case ProjectResultType.kePR_BLANK_MUST_BE_DVD_VIDEO:
                        {
                            // formatting a DVD-RW to video format doesn't make it usable
                            // for data work.  Give the user the option to format to special
                            // data mode.
                            if (MessageBoxResult.Yes ==
                                    MessageBoxWindow.Show(DiscTaskHelper.LoadString("RcsFormatNonBlankDVDRW"), MessageBoxButton.YesNo, MessageBoxImage.Question))
                            {
                                DiscToolsDlg dlg = new DiscToolsDlg(discTask.drive, ToolTaskType.kFormat);
                                dlg.ShowDialog();
                                // Only a successful format keeps the current state; declining or a
                                // failed format falls through to Stopped.
                                if (DiscToolsDlgResult.kDiscToolsSuccessfull == dlg.DiscToolsDlgResult)
                                {
                                    keepError = true;
                                }
                            }
                            break;
                        }
                    case ProjectResultType.kePR_NotEnoughSpaceForGI_OnTemporaryDrive:
                        {
                            // Requires discTask to be a CreateImageTaskPx, since the result of the
                            // as-cast is read for NeededKB without a check; FormatKB turns that
                            // figure into the text placed into the message template.
                            CreateImageTaskPx task = discTask as CreateImageTaskPx;
                            copyUI.ErrorData.Text = string.Format((String)copyUI.FindResource("Copy_ErrGIWrite"), DiscTaskHelper.FormatKB(task.NeededKB));
                            copyUI.ErrorData.ErrorButtons = ErrorButtons.YESNO;
                            copyUI.ErrorData.ShowAdvanced = true;
                            break;
                        }

                    default:
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(DiscTaskHelper.LoadString("RcsErrWriteErrorRetry"));
                            // The enum name is appended for every code except kePR_Normal and
                            // kePR_AbortSourceMediaChanged, which get only the generic retry text.
                            if (Error.Error != ProjectResultType.kePR_Normal && Error.Error != ProjectResultType.kePR_AbortSourceMediaChanged)  // Don't show error message for those error types
                            {
                                sb.AppendLine();
                                sb.AppendLine();
                                sb.Append(Error.Error.ToString());
                            }
                            copyUI.ErrorData.Text = sb.ToString();
                            copyUI.ErrorData.ErrorButtons = ErrorButtons.YESNO;
                            copyUI.ErrorData.ShowAdvanced = true;
                        }
                        break;
                }
            }

            // Every path except a successful format in the DVD-RW case stops the task, including
            // failures during verify.
            if (!keepError)
            {
                copyUI.TaskState = TaskState.Stopped;
            }
        }

        #endregion
    }
}
