/*
 * Wraps one HTTP GET as a yield instruction. The constructor starts the request. Each poll of
 * keepWaiting reports progress, and the first poll after completion writes the whole body to the
 * stream or flags an error. That poll then drops the stream, so nothing is written twice.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 用UnityWebRequest下载到文件流
/// </summary>
class WebRequestDownloader : BaseDownloader
{
    private UnityWebRequest _request;
    private AsyncOperation _operation;
    private int _total;
    private FileStream _fs;
    private Action<float> _onProgress;

    public WebRequestDownloader(int total, string url, FileStream fs, Action<float> onProgress)
    {
        _total = total;
        _fs = fs;
        _onProgress = onProgress;
        _request = UnityWebRequest.Get(url);
        _operation = _request.Send();
    }

    public override bool keepWaiting
    {
        get
        {
            if (_onProgress != null)
            {
                // A known total gives received bytes over total, capped at 1 (300 of 200 gives 1);
                // otherwise the request's own progress is used.
                _onProgress(_total > 0 ? Math.Min(1f, _request.downloadedBytes / (float)_total) : _request.downloadProgress);
            }
            if (!_operation.isDone)
            {
                return true;
            }
            if (_fs != null)
            {
                if (_request.isError || _request.responseCode != 200)
                {
                    _isError = true;
                }
                else
                {
                    _fs.Write(_request.downloadHandler.data, 0, _request.downloadHandler.data.Length);
                }
                _fs = null;
            }
            return false;
        }
    }

    public override void Dispose()
    {
        _request.Dispose();
    }
}
