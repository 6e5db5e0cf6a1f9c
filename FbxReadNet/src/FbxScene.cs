/*
 * Owns one native scene handle: it is created in the constructor, loaded by Open and released by
 * Dispose. Open clears the previous root node, loads the file with an optional progress callback,
 * and on success wraps the root node and reads the scale factor that meshes use when scaling
 * positions.
 */
namespace FbxReadNet
{
    public class FbxScene
    {
        unsafe private void* _pInfo;
        private bool _isOpened;

        private DelegateOnFbxImportProgress _onProgress;

        public FbxScene()
        {
            unsafe
            {
                _pInfo = FbxReadApi.Scene_Create();
            }
        }

        public void Dispose()
        {
            unsafe
            {
                FbxReadApi.Scene_Destroy(_pInfo);
            }
        }

        /// <summary>
        /// Forwards only the percentage; the native status pointer is ignored.
        /// </summary>
        unsafe private void FbxProgressCallback(float percent, byte* pStatus)
        {
            if (_onProgress != null) _onProgress(percent);
        }

        public bool Open(string filePath, DelegateOnFbxImportProgress onProgress = null)
        {
            _rootNode = null;
            _onProgress = onProgress;

            unsafe
            {
                // A missing handle or an empty path returns false before loading, leaving
                // _isOpened at its previous value.
                if (_pInfo == null || string.IsNullOrEmpty(filePath)) return false;

                FbxImportCallback progressCallback = null;
                if (onProgress != null)
                {
                    // Without a caller callback, null is passed and no progress is reported.
                    progressCallback = new FbxImportCallback(FbxProgressCallback);
                }

                _isOpened = (FbxReadApi.Scene_Load(_pInfo, filePath, progressCallback) > 0);

                if (_isOpened)
                {
                    // 拉起根节点
                    void* pRoot = FbxReadApi.Scene_GetRootNode(_pInfo);
                    _rootNode = new FbxNode(this, pRoot);

                    // 读取缩放系数
                    _scaleFactor = FbxReadApi.Scene_GetScaleFactor(_pInfo);
                }
            }
            return _isOpened;
        }

        /// <summary>
        /// Starts at 1 and is only replaced after a successful load, so a failed Open keeps the
        /// previous value.
        /// </summary>
        unsafe private double _scaleFactor = 1;
        public double ScaleFactor { get { return _scaleFactor; } }

        unsafe private FbxNode _rootNode;
        public FbxNode RootNode { get { return _rootNode; } }
    }
}
