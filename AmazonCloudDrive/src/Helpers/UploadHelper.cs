/*
 * Decides from an upload response whether a name conflict should be retried.
 */
using System;
using System.Net;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Helpers {
  public static class UploadHelper {
    public static bool RetryForNameConflict(this AmazonHttpResponse<Node> nodeResponse, string md5) {
      if (nodeResponse == null)
        throw new ArgumentNullException(nameof(nodeResponse), "[NullGuard] nodeResponse is null.");
      if (md5 == null)
        throw new ArgumentNullException(nameof(md5), "[NullGuard] md5 is null.");

      var node = nodeResponse.Data;

      // True only for 409 Conflict with a node MD5 that differs from md5, which includes a missing
      // node or properties, and with either ErrorType spelling. For example, Conflict, stored MD5
      // "aa", md5 "bb" and ErrorType "NameAlreadyExists" give true, while equal MD5s give false.
      if (nodeResponse.StatusCode == HttpStatusCode.Conflict && node?.ContentProperties?.MD5 != md5) {
        if (nodeResponse.ErrorType == "NAME_ALREADY_EXISTS" || 
            nodeResponse.ErrorType == "NameAlreadyExists") {
          return true;
        }
      }
      return false;
    }
  }
}
