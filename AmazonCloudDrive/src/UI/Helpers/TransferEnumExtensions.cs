/*
 * Turns transfer state enums into localized UI text and into coarser summaries. Status values go
 * through one of three dictionaries (upload, download, sync), and error values through a short or
 * a long dictionary. Each dictionary yields a resource key that Strings.Localize resolves to
 * display text. GetToolTip and GetDisplayString sit on top of these lookups and pick which one
 * applies from the status, the error and a retry-attention flag. GetHighestPriorityStatus
 * collapses a combined status value into one representative status, and ToUserStatus folds
 * TransferStatus into the smaller UserStatus set. The maps are private and set once at type
 * initialization, and the methods here only read them.
 */
using Amazon.CloudDrive.Database;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.Helpers
{
    /// <summary>
    /// Extension methods on TransferStatus and TransferError. Every string-returning method here
    /// either returns a non-null string or throws, so callers need no null check on the result.
    /// </summary>
    public static class TransferEnumExtensions
    {
        /// <summary>
        /// Resource keys for status labels in upload views. Several statuses share a key: None and
        /// Waiting both show the waiting label, both ignored statuses show the upload ignored
        /// label, and MultipartUploadCompleting shows the same completing label as Completing. A
        /// status with no entry here makes GetUploadString throw, and so also the GetToolTip and
        /// GetDisplayString branches that fall back to it.
        /// </summary>
        static readonly Dictionary<TransferStatus, string> UploadStatusStringMap = new Dictionary<TransferStatus, string>
        {
            { TransferStatus.None,                                               "clouddrive_desktop_statuswindow_statuswaiting"           },
            { TransferStatus.Waiting,                                            "clouddrive_desktop_statuswindow_statuswaiting"           },
            { TransferStatus.Processing,                                         "clouddrive_desktop_upload_statuswindow_statusuploading"  },
            { TransferStatus.Retrying,                                           "clouddrive_desktop_statuswindow_statusretrying"          },
            { TransferStatus.Completing,                                         "clouddrive_desktop_statuswindow_statuscompleting"        },
            { TransferStatus.Completed,                                          "clouddrive_desktop_statuswindow_statuscompleted"         },
            { TransferStatus.Ignored,                                            "clouddrive_desktop_upload_statuswindow_statusignored"    },
            { TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads,        "clouddrive_desktop_upload_statuswindow_statusignored"    },
            { TransferStatus.Skipped,                                            "clouddrive_desktop_upload_statuswindow_statusskipped"    },
            { TransferStatus.Canceled,                                           "clouddrive_desktop_statuswindow_statuscanceled"          },
            { TransferStatus.Errored,                                            "clouddrive_desktop_statuswindow_statusfailed"            },
            { TransferStatus.MultipartUploadCompleting,                          "clouddrive_desktop_statuswindow_statuscompleting"        },
        };

        /// <summary>
        /// Like the upload and sync maps, this map has an entry for Completing. Processing uses the
        /// downloading label.
        /// </summary>
        static readonly Dictionary<TransferStatus, string> DownloadStatusStringMap = new Dictionary<TransferStatus, string>
        {
            { TransferStatus.None,                                               "clouddrive_desktop_statuswindow_statuswaiting"           },
            { TransferStatus.Waiting,                                            "clouddrive_desktop_statuswindow_statuswaiting"           },
            { TransferStatus.Processing,                                         "clouddrive_desktop_upload_statuswindow_statusdownloading"},
            { TransferStatus.Retrying,                                           "clouddrive_desktop_statuswindow_statusretrying"          },
            { TransferStatus.Completing,                                         "clouddrive_desktop_statuswindow_statuscompleting"        },
            { TransferStatus.Completed,                                          "clouddrive_desktop_statuswindow_statuscompleted"         },
            { TransferStatus.Ignored,                                            "clouddrive_desktop_download_statuswindow_statusignored"  },
            { TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads,        "clouddrive_desktop_download_statuswindow_statusignored"  },
            { TransferStatus.Skipped,                                            "clouddrive_desktop_download_statuswindow_statusskipped"  },
            { TransferStatus.Canceled,                                           "clouddrive_desktop_statuswindow_statuscanceled"          },
            { TransferStatus.Errored,                                            "clouddrive_desktop_statuswindow_statusfailed"            },
            { TransferStatus.MultipartUploadCompleting,                          "clouddrive_desktop_statuswindow_statuscompleting"        },
        };

        /// <summary>
        /// Sync counterpart of the status maps. Processing uses the neutral processing key instead
        /// of an uploading or downloading one. Ignored, Skipped and the iOS-conflict status reuse
        /// the download-prefixed keys, so sync and download views show the same wording for those
        /// statuses.
        /// </summary>
        static readonly Dictionary<TransferStatus, string> SyncStatusStringMap = new Dictionary<TransferStatus, string>
        {
            { TransferStatus.None,                                               "clouddrive_desktop_statuswindow_statuswaiting"           },
            { TransferStatus.Waiting,                                            "clouddrive_desktop_statuswindow_statuswaiting"           },
            { TransferStatus.Processing,                                         "clouddrive_desktop_statuswindow_statusprocessing"        },
            { TransferStatus.Retrying,                                           "clouddrive_desktop_statuswindow_statusretrying"          },
            { TransferStatus.Completing,                                         "clouddrive_desktop_statuswindow_statuscompleting"        },
            { TransferStatus.Completed,                                          "clouddrive_desktop_statuswindow_statuscompleted"         },
            { TransferStatus.Ignored,                                            "clouddrive_desktop_download_statuswindow_statusignored"  },
            { TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads,        "clouddrive_desktop_download_statuswindow_statusignored"  },
            { TransferStatus.Skipped,                                            "clouddrive_desktop_download_statuswindow_statusskipped"  },
            { TransferStatus.Canceled,                                           "clouddrive_desktop_statuswindow_statuscanceled"          },
            { TransferStatus.Errored,                                            "clouddrive_desktop_statuswindow_statusfailed"            },
            { TransferStatus.MultipartUploadCompleting,                          "clouddrive_desktop_statuswindow_statuscompleting"        },
        };

        /// <summary>
        /// Resource keys for the compact error text shown in a status column. Many errors collapse
        /// onto a shared key: the size-change, in-use and concurrent-edit errors all read as file
        /// in use, every InsufficientPermissions variant shares one key, and most multipart
        /// failures share the multipart key. Some entries point to non-error keys: Canceled and
        /// NeedsCompletion reuse status labels, and NeedsPhotoLibraryPermissions uses the
        /// grant-permissions prompt. None maps to the unknown key, so an Errored row with no error
        /// set still gets text.
        /// </summary>
        static readonly Dictionary<TransferError, string> ShortErrorStringMap = new Dictionary<TransferError, string>
        {
            { TransferError.None,                                             "clouddrive_desktop_statuswindow_errorshortunknown"             },
            { TransferError.Unknown,                                          "clouddrive_desktop_statuswindow_errorshortunknown"             },
            { TransferError.Fatal,                                            "clouddrive_desktop_statuswindow_errorshortfatal"               },
            { TransferError.CloudDriveNodeConflict,                           "clouddrive_desktop_statuswindow_errorshortobjectconflict"      },
            { TransferError.ProtectedFolderConflict,                          "clouddrive_desktop_statuswindow_errorshortobjectconflict"      },
            { TransferError.OutOfStorage,                                     "clouddrive_desktop_statuswindow_errorshortoutofstorage"        },
            { TransferError.PathTooLong,                                      "clouddrive_desktop_statuswindow_errorshortpathtoolong"         },
            { TransferError.SizeChanged,                                      "clouddrive_desktop_statuswindow_errorshortfileinuse"           },
            { TransferError.SizeChangedBeforeUpload,                          "clouddrive_desktop_statuswindow_errorshortfileinuse"           },
            { TransferError.FileInUse,                                        "clouddrive_desktop_statuswindow_errorshortfileinuse"           },
            { TransferError.ConcurrentContentEdit,                            "clouddrive_desktop_statuswindow_errorshortfileinuse"           },
            { TransferError.UnauthorizedAccess,                               "clouddrive_desktop_statuswindow_errorshortpermissions"         },
            { TransferError.Canceled,                                         "clouddrive_desktop_statuswindow_statuscanceled"                },
            { TransferError.NetworkError,                                     "clouddrive_desktop_statuswindow_errorshortnetworkerror"        },
            { TransferError.IO,                                               "clouddrive_desktop_statuswindow_errorshortio"                  },
            { TransferError.FileOrDirectoryCorruptedAndUnreadable,            "clouddrive_desktop_statuswindow_errorshortio"                  },
            { TransferError.ObjectDisposed,                                   "clouddrive_desktop_statuswindow_errorshortunknown"             },
            { TransferError.CloudDriveOverQuota,                              "clouddrive_desktop_statuswindow_errorshortclouddriveoverquota" },
            { TransferError.Security,                                         "clouddrive_desktop_statuswindow_errorshortpermissions"         },
            { TransferError.FileConflict,                                     "clouddrive_desktop_statuswindow_errorshort_local_fileconflict" },
            { TransferError.NodeNotFound,                                     "clouddrive_desktop_statuswindow_errorshort_local_filenotfound" },
            { TransferError.FileNotFound,                                     "clouddrive_desktop_statuswindow_errorshort_local_filenotfound" },
            { TransferError.FileTypeNotSupported,                             "clouddrive_desktop_statuswindow_errorshortiphotonotsupported"  },
            { TransferError.FolderNotFound,                                   "clouddrive_desktop_statuswindow_errorshort_local_foldernotfound" },
            { TransferError.DriveNotFound,                                    "clouddrive_desktop_statuswindow_errorshort_local_drivenotfound" },
            { TransferError.NetworkDriveNotFound,                             "clouddrive_desktop_statuswindow_errorshort_local_networkdrivenotfound" },
            { TransferError.RootDirectoryUploaded,                            "clouddrive_desktop_statuswindow_errorshort_local_rootdirectoryuploaded" },
            { TransferError.CloudDriveFileSizeLimitExceeded,                  "clouddrive_desktop_statuswindow_errorshort_cloud_maxfilesizeexceeded" },
            { TransferError.InvalidCharacters,                                "clouddrive_desktop_statuswindow_errorshort_pathinvalidcharacters"            },
            { TransferError.PathCollision,                                    "clouddrive_desktop_statuswindow_errorshort_filepathcollision"                },
            { TransferError.InsufficientPermissionsForMove,                   "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForUpdateMetadata,         "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForTrashRestore,           "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForPurge,                  "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForDownload,               "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForShare,                  "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForAddChild,               "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForUpdateContent,          "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsUnknown,                   "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.NeedsCompletion,                                  "clouddrive_desktop_statuswindow_statuscompleting"                                                     },
            { TransferError.NoResumeState,                                    "clouddrive_desktop_statuswindow_errorshortunknown"                                                     },
            { TransferError.ParentNodeUnavailable,                            "clouddrive_desktop_statuswindow_errorshortfatal"                                                     },
            { TransferError.MissingFileData,                                  "clouddrive_desktop_statuswindow_errorshortmissingfiledata"                                             },
            { TransferError.PhotoLibraryEditedContentNotFound,                "clouddrive_desktop_statuswindow_errorshort_local_filenotfound" },
            { TransferError.NeedsPhotoLibraryPermissions,                     "clouddrive_desktop_photolibrary_grantpermissions" },
            { TransferError.MultipartUploadFileSizeLimitExceeded,             "clouddrive_desktop_statuswindow_errorshort_cloud_maxfilesizeexceeded" },
            { TransferError.InvalidNodeKind,                                  "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.InvalidNodeStateForUpdate,                        "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.AuthenticationError,                              "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.PreconditionFailed,                               "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.TooManyRequests,                                  "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadNotFound,                          "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadInvalidRequest,                    "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadCompletionMissingParts,            "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadAlreadyCompleted,                  "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadAlreadyAborted,                    "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadExpired,                           "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadCompletionInProgress,              "clouddrive_desktop_statuswindow_statuscompleting"          },
            { TransferError.MultipartUploadFailed,                            "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.TemporaryFileAccess,                              "clouddrive_desktop_statuswindow_errorshortpermissions"     },
            { TransferError.TargetTypeUnknown,                                "clouddrive_desktop_statuswindow_errorshortunknown"         },
            { TransferError.BadRequest,                                       "clouddrive_desktop_statuswindow_errorshortunknown"         },
            { TransferError.MultipartUploadUnknown,                           "clouddrive_desktop_statuswindow_errorshortunknown"         },
            { TransferError.CloudOperationWasUnsuccessful,                    "clouddrive_desktop_statuswindow_errorshort_cloudoperationunsuccessful" },
            { TransferError.NetworkRedirect,                                  "clouddrive_desktop_statuswindow_errorshort_networkredirect"           },
        };

        /// <summary>
        /// Long counterparts used for tooltips and detail text, keyed by the same errors as
        /// ShortErrorStringMap but finer in places. Each InsufficientPermissions variant has its
        /// own key, ProtectedFolderConflict uses a sync-window key, NodeNotFound uses a cloud key
        /// where the short map uses the local file-not-found key, and ParentNodeUnavailable gets a
        /// specific key where the short map says fatal. An error present in one map but not the
        /// other works in one getter and throws in the other.
        /// </summary>
        static readonly Dictionary<TransferError, string> LongErrorStringMap = new Dictionary<TransferError, string>
        {
            { TransferError.None,                                              "clouddrive_desktop_statuswindow_errorlongunknown"                        },
            { TransferError.Unknown,                                           "clouddrive_desktop_statuswindow_errorlongunknown"                        },
            { TransferError.Fatal,                                             "clouddrive_desktop_statuswindow_errorlongfatal"                          },
            { TransferError.CloudDriveNodeConflict,                            "clouddrive_desktop_statuswindow_errorlongobjectconflict"                 },
            { TransferError.ProtectedFolderConflict,                           "clouddrive_desktop_syncwindow_cantsyncprotectedfolder"                   },
            { TransferError.OutOfStorage,                                      "clouddrive_desktop_statuswindow_errorlongoutofstorage"                   },
            { TransferError.PathTooLong,                                       "clouddrive_desktop_statuswindow_errorlongpathtoolong"                    },
            { TransferError.SizeChanged,                                       "clouddrive_desktop_statuswindow_errorlongfileinuse"                      },
            { TransferError.SizeChangedBeforeUpload,                           "clouddrive_desktop_statuswindow_errorlongfileinuse"                      },
            { TransferError.FileInUse,                                         "clouddrive_desktop_statuswindow_errorlongfileinuse"                      },
            { TransferError.ConcurrentContentEdit,                             "clouddrive_desktop_statuswindow_errorlongfileinuse"                      },
            { TransferError.UnauthorizedAccess,                                "clouddrive_desktop_statuswindow_errorlongpermissions"                    },
            { TransferError.Canceled,                                          "clouddrive_desktop_statuswindow_statuscanceled"                          },
            { TransferError.NetworkError,                                      "clouddrive_desktop_statuswindow_errorlongnetworkerror"                   },
            { TransferError.IO,                                                "clouddrive_desktop_statuswindow_errorlongio"                             },
            { TransferError.FileOrDirectoryCorruptedAndUnreadable,             "clouddrive_desktop_statuswindow_errorlongio"                             },
            { TransferError.ObjectDisposed,                                    "clouddrive_desktop_statuswindow_errorlongunknown"                        },
            { TransferError.CloudDriveOverQuota,                               "clouddrive_desktop_statuswindow_errorlongclouddriveoverquota"            },
            { TransferError.Security,                                          "clouddrive_desktop_statuswindow_errorlongpermissions"                    },
            { TransferError.FileConflict,                                      "clouddrive_desktop_statuswindow_errorlong_local_fileconflict"            },
            { TransferError.NodeNotFound,                                      "clouddrive_desktop_statuswindow_errorlong_cloud_nodenotfound"            },
            { TransferError.FileNotFound,                                      "clouddrive_desktop_statuswindow_errorlong_local_filenotfound"            },
            { TransferError.FileTypeNotSupported,                              "clouddrive_desktop_statuswindow_errorshortiphotonotsupported"            },
            { TransferError.FolderNotFound,                                    "clouddrive_desktop_statuswindow_errorlong_local_foldernotfound"          },
            { TransferError.DriveNotFound,                                     "clouddrive_desktop_statuswindow_errorlong_local_drivenotfound"           },
            { TransferError.NetworkDriveNotFound,                              "clouddrive_desktop_statuswindow_errorlong_local_networkdrivenotfound"    },
            { TransferError.RootDirectoryUploaded,                             "clouddrive_desktop_statuswindow_errorlong_local_rootdirectoryuploaded"   },
            { TransferError.CloudDriveFileSizeLimitExceeded,                   "clouddrive_desktop_statuswindow_errorlong_cloud_maxfilesizeexceeded"     },
            { TransferError.InvalidCharacters,                                 "clouddrive_desktop_statuswindow_errorlong_pathinvalidcharacters"         },
            { TransferError.PathCollision,                                     "clouddrive_desktop_statuswindow_errorlong_filepathcollision"             },
            { TransferError.InsufficientPermissionsForMove,                    "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForMove" },
            { TransferError.InsufficientPermissionsForUpdateMetadata,          "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateMetadata" },
            { TransferError.InsufficientPermissionsForTrashRestore,            "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForTrashRestore" },
            { TransferError.InsufficientPermissionsForPurge,                   "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForPurge" },
            { TransferError.InsufficientPermissionsForDownload,                "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForDownload" },
            { TransferError.InsufficientPermissionsForShare,                   "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForShare" },
            { TransferError.InsufficientPermissionsForAddChild,                "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForAddChild" },
            { TransferError.InsufficientPermissionsForUpdateContent,           "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateContent" },
            { TransferError.InsufficientPermissionsUnknown,                    "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_Unknown" },
            { TransferError.NeedsCompletion,                                   "clouddrive_desktop_statuswindow_statuscompleting_detail"                 },
            { TransferError.NoResumeState,                                     "clouddrive_desktop_statuswindow_errorlongunknown"                        },
            { TransferError.ParentNodeUnavailable,                             "clouddrive_desktop_statuswindow_errorlongparentdoesnotexist"             },
            { TransferError.MissingFileData,                                   "clouddrive_desktop_statuswindow_errorlongmissingfiledata"                },
            { TransferError.PhotoLibraryEditedContentNotFound,                 "clouddrive_desktop_statuswindow_errorlong_local_filenotfound"            },
            { TransferError.NeedsPhotoLibraryPermissions,                      "clouddrive_desktop_photolibrary_confirmpermissions" },
            { TransferError.MultipartUploadFileSizeLimitExceeded,              "clouddrive_desktop_statuswindow_errorlong_cloud_maxfilesizeexceeded" },
            { TransferError.InvalidNodeKind,                                   "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.InvalidNodeStateForUpdate,                         "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.AuthenticationError,                               "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.PreconditionFailed,                                "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.TooManyRequests,                                   "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadNotFound,                           "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadInvalidRequest,                     "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadCompletionMissingParts,             "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadAlreadyCompleted,                   "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadAlreadyAborted,                     "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadExpired,                            "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadCompletionInProgress,               "clouddrive_desktop_statuswindow_statuscompleting_detail"  },
            { TransferError.MultipartUploadFailed,                             "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.TemporaryFileAccess,                               "clouddrive_desktop_statuswindow_errorlongpermissions"     },
            { TransferError.TargetTypeUnknown,                                 "clouddrive_desktop_statuswindow_errorlongunknown"         },
            { TransferError.BadRequest,                                        "clouddrive_desktop_statuswindow_errorlongunknown"         },
            { TransferError.MultipartUploadUnknown,                            "clouddrive_desktop_statuswindow_errorlongunknown"         },
            { TransferError.CloudOperationWasUnsuccessful,                     "clouddrive_desktop_statuswindow_errorlong_cloudoperationunsuccessful" },
            { TransferError.NetworkRedirect,                                   "clouddrive_desktop_statuswindow_errorlong_networkredirect"            },
        };

        /// <summary>
        /// Partial override map for download wording, consulted before LongErrorStringMap by
        /// GetDownloadLongString. It only holds errors whose download text differs, so a miss here
        /// is the normal case and not an error.
        /// </summary>
        static readonly Dictionary<TransferError, string> DownloadLongErrorStringMap = new Dictionary<TransferError, string>
        {
            { TransferError.FileNotFound,                                      "clouddrive_desktop_statuswindow_downloaderrorlong_local_filenotfound"    },
            { TransferError.FolderNotFound,                                    "clouddrive_desktop_statuswindow_downloaderrorlong_local_foldernotfound"  },
        };

        /// <summary>
        /// Looks up the error's long resource key and localizes it. An error with no entry in
        /// LongErrorStringMap surfaces as a KeyNotFoundException whose message names the error
        /// value, with the dictionary's own exception kept as InnerException.
        /// </summary>
        public static string GetLongString(this TransferError error)
        {
            string result;
            // Both the dictionary indexer and Localize run inside the try, so a
            // KeyNotFoundException from either is wrapped, while other exception types pass
            // through unchanged.
            try
            {
                result = Strings.Localize(LongErrorStringMap[error]);
            }
            catch (KeyNotFoundException ex)
            {
                // Rethrowing with the enum value in the message ties a missing map entry to the
                // exact TransferError from a log line alone.
                throw new KeyNotFoundException($"KeyNotFoundException for TransferError: {error}", ex);
            }

            // The null-coalescing throw turns a null localized string into an
            // InvalidOperationException, which keeps the non-null return promise that GetToolTip
            // and GetLongStringWithRetry build on.
            return result ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Download-specific long text. FileNotFound and FolderNotFound take their wording from
        /// DownloadLongErrorStringMap, and every other error falls back to LongErrorStringMap
        /// exactly as GetLongString would. For example, FolderNotFound resolves the
        /// downloaderrorlong folder key, while NetworkDriveNotFound is absent from the override map
        /// and resolves the shared long key.
        /// </summary>
        public static string GetDownloadLongString(this TransferError error)
        {
            string result;
            try
            {
                // TryGetValue is used on the override map so a miss there costs no exception. Only
                // a miss in the fallback map throws and gets wrapped below.
                result = DownloadLongErrorStringMap.TryGetValue(error, out var value) ? Strings.Localize(value) : Strings.Localize(LongErrorStringMap[error]);
            }
            catch (KeyNotFoundException ex)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferError: {error}", ex);
            }

            return result ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Builds a two-line message: the long error text followed by the localized will-retry
        /// sentence. AppendLine adds Environment.NewLine after the first part, so the result is
        /// long text, a newline, then the retry text, with no trailing newline.
        /// </summary>
        public static string GetLongStringWithRetry(this TransferError error)
        {
            string result;
            try
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendLine(error.GetLongString());
                // The retry sentence is read directly as a Strings property rather than through a
                // map key and Localize, so it does not depend on the error value.
                stringBuilder.Append(Strings.clouddrive_desktop_statuswindow_errorlong_willretry);

                result = stringBuilder.ToString();
            }
            catch (KeyNotFoundException ex)
            {
                // A missing LongErrorStringMap entry has already been wrapped once inside
                // GetLongString. Here it is wrapped a second time, so the dictionary's own
                // exception sits two InnerException levels down.
                throw new KeyNotFoundException($"KeyNotFoundException for TransferError: {error}", ex);
            }

            return result ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Short counterpart of GetLongString, reading ShortErrorStringMap with the same wrapping
        /// of a missing key and the same null guard. Short keys are shared more widely: for
        /// example, every InsufficientPermissions variant resolves to one short key, while the long
        /// map keeps a separate key for each.
        /// </summary>
        public static string GetShortString(this TransferError error)
        {
            string result;
            try
            {
                result = Strings.Localize(ShortErrorStringMap[error]);
            }
            catch (KeyNotFoundException ex)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferError: {error}", ex);
            }

            return result ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Groups errors that describe local content that could not be found or read. IO counts as
        /// missing here. NodeNotFound and NetworkDriveNotFound fall to the default branch and
        /// return false, as does every error not listed.
        /// </summary>
        public static bool IsFileOrFolderMissingError(this TransferError error)
        {
            switch (error)
            {
                case TransferError.IO:
                case TransferError.FileNotFound:
                case TransferError.FolderNotFound:
                case TransferError.DriveNotFound:
                case TransferError.PhotoLibraryEditedContentNotFound:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Chooses tooltip text from the status first and, for only some statuses, from the error.
        /// Statuses whose branch does not test the error fall back to the upload status label even
        /// when an error is set. Every branch ends in a non-null string or an exception.
        /// </summary>
        public static string GetToolTip(this TransferStatus status, TransferError error)
        {
            switch (status)
            {
                case TransferStatus.Completing:
                    // Completing gets the detail sentence instead of the short completing label
                    // that the status maps hold.
                    return Strings.clouddrive_desktop_statuswindow_statuscompleting_detail ?? throw new InvalidOperationException();
                case TransferStatus.Errored:
                    // Errored always shows the full long error text. With error None this resolves
                    // to the unknown long key rather than failing.
                    return error.GetLongString() ?? throw new InvalidOperationException();
                case TransferStatus.Waiting:
                    // A Waiting item with an error gets the long error text plus the will-retry
                    // line, and with None it gets the plain waiting label. For example, Waiting
                    // with NetworkError gives the long network-error text, a newline, then the
                    // retry sentence.
                    return error != TransferError.None ? error.GetLongStringWithRetry() ?? throw new InvalidOperationException() : status.GetUploadString() ?? throw new InvalidOperationException();
                case TransferStatus.Ignored:
                    // Only NeedsPhotoLibraryPermissions changes an Ignored tooltip, to its long
                    // text (the confirm-permissions key). Any other error leaves the upload map's
                    // ignored label.
                    return error == TransferError.NeedsPhotoLibraryPermissions ? error.GetLongString() ?? throw new InvalidOperationException() : status.GetUploadString() ?? throw new InvalidOperationException();
                case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                    // This status disregards the error entirely and uses a dedicated tooltip
                    // string read directly from Strings.
                    return Strings.clouddrive_desktop_iosdedupeprompt_backupitem_tooltip ?? throw new InvalidOperationException();
                default:
                    // Covers None, Processing, Retrying, Completed, Skipped, Canceled,
                    // MultipartUploadCompleting and any other value, all through GetUploadString.
                    // That call throws for a value missing from UploadStatusStringMap.
                    return status.GetUploadString() ?? throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Short status text for a row. The checks run in a fixed order and the first match wins:
        /// Errored status, then the photo-library permission error under any status, then the
        /// retry-attention flag, then the upload status label. For example, status Waiting with
        /// error NeedsPhotoLibraryPermissions and the flag true returns the short grant-permissions
        /// text, because the error check comes before the flag.
        /// </summary>
        public static string GetDisplayString(this TransferStatus status, TransferError error, bool retryNeedsUserAttenttention)
        {
            if (status == TransferStatus.Errored)
            {
                // Errored with error None still yields text, because ShortErrorStringMap maps None
                // to the short unknown key.
                return error.GetShortString() ?? throw new InvalidOperationException();
            }

            if (error == TransferError.NeedsPhotoLibraryPermissions)
            {
                return error.GetShortString() ?? throw new InvalidOperationException();
            }

            // The flag is only consulted once the status is not Errored and the error is not the
            // permission one. It then replaces the status label with a generic warning string.
            if (retryNeedsUserAttenttention)
            {
                return Strings.clouddrive_desktop_statuswindow_statuswarning ?? throw new InvalidOperationException();
            }

            // All remaining cases use the upload map. This method takes no transfer direction, so
            // download and sync rows reaching this line get upload wording too.
            return status.GetUploadString() ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Localizes the upload label for a status. A status without an UploadStatusStringMap entry
        /// raises a KeyNotFoundException naming that status. GetToolTip and GetDisplayString use
        /// this method for their fallbacks.
        /// </summary>
        public static string GetUploadString(this TransferStatus status)
        {
            string result;
            try
            {
                result = Strings.Localize(UploadStatusStringMap[status]);
            }
            catch (KeyNotFoundException ex)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferStatus: {status}", ex);
            }

            return result ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Same lookup against DownloadStatusStringMap. It yields different keys from the upload
        /// version for Processing, both ignored statuses and Skipped.
        /// </summary>
        public static string GetDownloadString(this TransferStatus status)
        {
            string result;
            try
            {
                result = Strings.Localize(DownloadStatusStringMap[status]);
            }
            catch (KeyNotFoundException ex)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferStatus: {status}", ex);
            }

            return result ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Same lookup against SyncStatusStringMap, whose Processing label is the neutral
        /// processing key rather than an uploading or downloading one.
        /// </summary>
        public static string GetSyncString(this TransferStatus status)
        {
            string result;
            try
            {
                result = Strings.Localize(SyncStatusStringMap[status]);
            }
            catch (KeyNotFoundException ex)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferStatus: {status}", ex);
            }

            return result ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Reduces a value that may carry several status flags to one status, testing flags in
        /// priority order. The method can only return Errored, Processing, Waiting or Completed.
        /// </summary>
        public static TransferStatus GetHighestPriorityStatus(this TransferStatus statusBloom)
        {
            // Errored outranks everything, so a combined value carrying both the Errored and
            // Processing flags reports Errored.
            if (statusBloom.IsFlagSet(TransferStatus.Errored))
                return TransferStatus.Errored;
            // Processing is checked before the pending flags, so active work in a combined value
            // hides any queued or retrying items.
            if (statusBloom.IsFlagSet(TransferStatus.Processing))
                return TransferStatus.Processing;
            // Waiting, Retrying and Completing all collapse to Waiting, so callers never get
            // Retrying or Completing back from this method.
            if (statusBloom.IsFlagSet(TransferStatus.Waiting) ||
                statusBloom.IsFlagSet(TransferStatus.Retrying) ||
                statusBloom.IsFlagSet(TransferStatus.Completing))
                return TransferStatus.Waiting;
            // Reached when none of the five flags tested above is set. Any other flag the value
            // carries, such as Canceled or Skipped, therefore also ends up reported as Completed.
            return TransferStatus.Completed;
        }

        /// <summary>
        /// Maps a detailed TransferStatus onto the smaller UserStatus set. Several statuses merge
        /// into one user-facing state, and any status not named falls to Waiting.
        /// </summary>
        public static UserStatus ToUserStatus(this TransferStatus status)
        {
            switch (status)
            {
                case TransferStatus.Errored:
                    return UserStatus.Failed;
                case TransferStatus.Processing:
                // MultipartUploadCompleting counts as active work, while plain Completing is not
                // listed and falls to the default, reading as Waiting.
                case TransferStatus.MultipartUploadCompleting:
                    return UserStatus.Processing;
                case TransferStatus.Canceled:
                    return UserStatus.Canceled;
                case TransferStatus.Completed:
                // Both ignored statuses are reported as Completed, so UserStatus has no separate
                // ignored state for them.
                case TransferStatus.Ignored:
                case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                    return UserStatus.Completed;
                case TransferStatus.Skipped:
                    return UserStatus.Skipped;
                // The default covers None, Waiting, Retrying, Completing and any value added to
                // TransferStatus later without a case here.
                default:
                    return UserStatus.Waiting;
            }
        }
    }
}
