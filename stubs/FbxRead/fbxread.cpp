// Stand-in for the native FbxRead.dll reader (FbxReadNet, FbxReadNet.FbxReadApi).
// Built as libFbxRead.so, which Mono finds for DllImport("FbxRead.dll"). Reads one FBX file
// through Debian's Assimp (libassimp) and hands out its node tree, meshes and materials with
// the C entry points FbxReadApi declares (all cdecl, plain C names).
//
// Contract (from FbxScene.cs, FbxNode.cs, FbxMesh.cs, FbxMaterial.cs and
// shared/gaps/004-fbxreadnet.md §2-3):
// - Scene_Load gets a NUL-terminated UTF-16LE path (LPWStr) with '\' separators; it is turned
//   into UTF-8 and every '\' into '/'. Returns 1 on success, 0 on failure. The progress callback
//   (may be NULL) gets percent 0..100 on the calling thread during the load only.
// - Node, mesh and material handles stay valid until Scene_Destroy (or the next Scene_Load).
// - Node type: 4 (eMesh) for a node that carries triangles, else 1 (eNull). Assimp keeps no
//   FBX attribute type, so that is all this stand-in can tell.
// - A node's mesh is rebuilt from the aiMeshes Assimp splits it into (one per material): the
//   node's triangles in mMeshes order, a distinct material list in first-seen order and one
//   index into that list per triangle. Positions and normals are moved by the node's global
//   transform (Assimp keeps geometry node-local; the FBX reader handed out final placement).
//   No axis or unit change: ScaleFactor is the file's UnitScaleFactor (cm = 1).
// - Strings are written as NUL-terminated UTF-8, cut to len - 1 bytes on a character boundary.
// - Material_ReadColors writes 15 doubles (ambient, diffuse, specular, emissive, opacity,
//   shininess, reflectivity) for Phong-like materials, else 10 (ambient, diffuse, emissive,
//   opacity), and returns that count.
// - Texture files are returned as absolute paths. Embedded textures are written out into a
//   "<file>.fbm" folder beside the FBX file, as the FBX SDK does, since the caller reads them
//   after the scene is gone.

#include <assimp/Importer.hpp>
#include <assimp/ProgressHandler.hpp>
#include <assimp/material.h>
#include <assimp/postprocess.h>
#include <assimp/scene.h>
#include <assimp/config.h>

#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#include <map>
#include <memory>
#include <string>
#include <vector>

#define FBXREAD_API extern "C" __attribute__((visibility("default")))

typedef void (*FbxImportCallback)(float progress, const char* status);

struct FbxScene;

struct FbxMaterialRef
{
    FbxScene* scene;
    const aiMaterial* material;
};

struct FbxNodeMesh
{
    std::vector<const aiMesh*> meshes;        // the node's meshes that hold triangles
    std::vector<int> meshMaterialPos;         // per mesh: index into materials, -1 = none
    std::vector<FbxMaterialRef*> materials;   // distinct materials, first-seen order
    aiMatrix4x4 global;
    aiMatrix3x3 normalMatrix;
    int polygonCount = 0;
    bool hasNormals = false;
    bool hasUvs = false;
};

struct FbxNodeRef
{
    FbxScene* scene;
    const aiNode* node;
    std::vector<FbxNodeRef*> children;
    std::unique_ptr<FbxNodeMesh> mesh;        // built on the first Node_GetAttribute
};

struct FbxScene
{
    Assimp::Importer importer;
    const aiScene* scene = nullptr;
    std::string filePath;                     // absolute, '/' separators
    std::string dir;                          // folder of filePath, no trailing '/'
    double unitScale = 1;
    std::vector<std::unique_ptr<FbxNodeRef>> nodes;
    std::vector<std::unique_ptr<FbxMaterialRef>> materials;   // by scene material index
    std::map<int, std::string> embeddedFiles;                 // texture index -> written file

    void Clear()
    {
        nodes.clear();
        materials.clear();
        embeddedFiles.clear();
        importer.FreeScene();
        scene = nullptr;
        unitScale = 1;
    }
};

// Hands Assimp's load progress (0..1) on to the caller's callback as percent.
class CallbackProgress : public Assimp::ProgressHandler
{
public:
    explicit CallbackProgress(FbxImportCallback cb) : _cb(cb) {}

    bool Update(float percentage) override
    {
        if (_cb != nullptr && percentage >= 0) _cb(percentage * 100.0f, "");
        return true;
    }

private:
    FbxImportCallback _cb;
};

// ---------------------------------------------------------------------------------------------
// helpers

static std::string Utf16ToUtf8(const uint16_t* p)
{
    std::string s;
    if (p == nullptr) return s;
    while (*p != 0)
    {
        uint32_t c = *p++;
        if (c >= 0xD800 && c < 0xDC00 && *p >= 0xDC00 && *p < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*p++ - 0xDC00);
        }
        if (c < 0x80)
        {
            s += (char)c;
        }
        else if (c < 0x800)
        {
            s += (char)(0xC0 | (c >> 6));
            s += (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            s += (char)(0xE0 | (c >> 12));
            s += (char)(0x80 | ((c >> 6) & 0x3F));
            s += (char)(0x80 | (c & 0x3F));
        }
        else
        {
            s += (char)(0xF0 | (c >> 18));
            s += (char)(0x80 | ((c >> 12) & 0x3F));
            s += (char)(0x80 | ((c >> 6) & 0x3F));
            s += (char)(0x80 | (c & 0x3F));
        }
    }
    return s;
}

static std::string ToSlash(std::string s)
{
    for (char& ch : s)
    {
        if (ch == '\\') ch = '/';
    }
    return s;
}

static std::string FileNameOf(const std::string& path)
{
    size_t pos = path.find_last_of('/');
    return pos == std::string::npos ? path : path.substr(pos + 1);
}

static bool IsFile(const std::string& path)
{
    struct stat st;
    return !path.empty() && stat(path.c_str(), &st) == 0 && S_ISREG(st.st_mode);
}

static std::string RealPath(const std::string& path)
{
    char buf[PATH_MAX];
    if (realpath(path.c_str(), buf) != nullptr) return buf;
    return path;
}

// Writes s as a NUL-terminated string into buf (len bytes with the NUL); returns bytes written.
static int WriteString(const std::string& s, uint8_t* buf, int len)
{
    if (buf == nullptr || len <= 0) return 0;
    size_t n = s.size();
    if (n > (size_t)(len - 1))
    {
        n = (size_t)(len - 1);
        // do not leave half a UTF-8 character at the end
        while (n > 0 && ((uint8_t)s[n] & 0xC0) == 0x80) n--;
    }
    memcpy(buf, s.data(), n);
    buf[n] = 0;
    return (int)n;
}

static void BuildNodes(FbxScene* scene, FbxNodeRef* ref)
{
    for (unsigned i = 0; i < ref->node->mNumChildren; i++)
    {
        scene->nodes.emplace_back(new FbxNodeRef{scene, ref->node->mChildren[i], {}, nullptr});
        FbxNodeRef* child = scene->nodes.back().get();
        ref->children.push_back(child);
        BuildNodes(scene, child);
    }
}

static int TriangleCount(const aiMesh* mesh)
{
    int count = 0;
    for (unsigned f = 0; f < mesh->mNumFaces; f++)
    {
        if (mesh->mFaces[f].mNumIndices == 3) count++;
    }
    return count;
}

static bool HasTriangles(const FbxScene* scene, const aiNode* node)
{
    for (unsigned i = 0; i < node->mNumMeshes; i++)
    {
        if (TriangleCount(scene->scene->mMeshes[node->mMeshes[i]]) > 0) return true;
    }
    return false;
}

static FbxNodeMesh* BuildNodeMesh(FbxNodeRef* ref)
{
    const aiScene* s = ref->scene->scene;
    std::unique_ptr<FbxNodeMesh> nm(new FbxNodeMesh());

    std::vector<unsigned> materialIndices;
    for (unsigned i = 0; i < ref->node->mNumMeshes; i++)
    {
        const aiMesh* mesh = s->mMeshes[ref->node->mMeshes[i]];
        int triangles = TriangleCount(mesh);
        if (triangles <= 0) continue;

        int pos = -1;
        for (size_t k = 0; k < materialIndices.size(); k++)
        {
            if (materialIndices[k] == mesh->mMaterialIndex) pos = (int)k;
        }
        if (pos < 0)
        {
            pos = (int)materialIndices.size();
            materialIndices.push_back(mesh->mMaterialIndex);
        }

        nm->meshes.push_back(mesh);
        nm->meshMaterialPos.push_back(pos);
        nm->polygonCount += triangles;
        if (mesh->HasNormals()) nm->hasNormals = true;
        if (mesh->HasTextureCoords(0)) nm->hasUvs = true;
    }

    for (unsigned index : materialIndices)
    {
        nm->materials.push_back(ref->scene->materials[index].get());
    }
    // Geometry without a material gets Assimp's default material; alone, it counts as none.
    if (nm->materials.size() == 1)
    {
        aiString name;
        nm->materials[0]->material->Get(AI_MATKEY_NAME, name);
        if (strcmp(name.C_Str(), AI_DEFAULT_MATERIAL_NAME) == 0) nm->materials.clear();
    }

    // 全局变换: 根到本节点
    aiMatrix4x4 global = ref->node->mTransformation;
    for (const aiNode* p = ref->node->mParent; p != nullptr; p = p->mParent)
    {
        global = p->mTransformation * global;
    }
    nm->global = global;
    aiMatrix3x3 normalMatrix(global);
    if (normalMatrix.Determinant() != 0)
    {
        normalMatrix.Inverse().Transpose();
    }
    nm->normalMatrix = normalMatrix;

    ref->mesh = std::move(nm);
    return ref->mesh.get();
}

static double ReadScaleFactor(const aiScene* s)
{
    const aiMetadata* meta = s->mMetaData;
    if (meta == nullptr) return 1;
    for (unsigned i = 0; i < meta->mNumProperties; i++)
    {
        if (strcmp(meta->mKeys[i].C_Str(), "UnitScaleFactor") != 0) continue;
        const aiMetadataEntry& e = meta->mValues[i];
        if (e.mData == nullptr) return 1;
        switch (e.mType)
        {
        case AI_FLOAT: return *(const float*)e.mData;
        case AI_DOUBLE: return *(const double*)e.mData;
        case AI_INT32: return *(const int32_t*)e.mData;
        default: return 1;
        }
    }
    return 1;
}

// Writes an embedded (compressed) texture into "<file>.fbm/" beside the FBX file, once per scene.
static std::string WriteEmbeddedTexture(FbxScene* scene, int index)
{
    auto found = scene->embeddedFiles.find(index);
    if (found != scene->embeddedFiles.end()) return found->second;

    std::string result;
    const aiTexture* tex = scene->scene->mTextures[index];
    if (tex->mHeight == 0 && tex->pcData != nullptr && tex->mWidth > 0)
    {
        std::string name = FileNameOf(ToSlash(tex->mFilename.C_Str()));
        if (name.empty())
        {
            std::string hint(tex->achFormatHint, strnlen(tex->achFormatHint, sizeof(tex->achFormatHint)));
            name = "texture" + std::to_string(index) + "." + (hint.empty() ? std::string("bin") : hint);
        }
        std::string stem = FileNameOf(scene->filePath);
        size_t dot = stem.find_last_of('.');
        if (dot != std::string::npos) stem = stem.substr(0, dot);
        std::string fbmDir = scene->dir + "/" + stem + ".fbm";
        mkdir(fbmDir.c_str(), 0755);

        std::string path = fbmDir + "/" + name;
        FILE* f = fopen(path.c_str(), "wb");
        if (f != nullptr)
        {
            size_t written = fwrite(tex->pcData, 1, tex->mWidth, f);
            fclose(f);
            if (written == tex->mWidth) result = path;
        }
    }
    scene->embeddedFiles[index] = result;
    return result;
}

// Finds name in dir ignoring case (Windows-made files often differ in case).
static std::string FindNoCase(const std::string& dir, const std::string& name)
{
    std::string result;
    DIR* d = opendir(dir.c_str());
    if (d == nullptr) return result;
    while (struct dirent* e = readdir(d))
    {
        if (strcasecmp(e->d_name, name.c_str()) == 0)
        {
            result = dir + "/" + e->d_name;
            break;
        }
    }
    closedir(d);
    return result;
}

static std::string ResolveTexture(FbxScene* scene, const char* stored)
{
    std::pair<const aiTexture*, int> embedded = scene->scene->GetEmbeddedTextureAndIndex(stored);
    if (embedded.first != nullptr) return WriteEmbeddedTexture(scene, embedded.second);
    if (stored[0] == '*') return "";

    std::string path = ToSlash(stored);
    std::string name = FileNameOf(path);
    if (name.empty()) return "";
    bool isAbsolute = (path[0] == '/');
    // D:/... 之类的Windows路径在这里没有意义, 只看文件名
    bool isForeign = (path.size() > 1 && path[1] == ':');

    if (isAbsolute && IsFile(path)) return RealPath(path);
    if (!isAbsolute && !isForeign && IsFile(scene->dir + "/" + path)) return RealPath(scene->dir + "/" + path);
    if (IsFile(scene->dir + "/" + name)) return RealPath(scene->dir + "/" + name);
    std::string noCase = FindNoCase(scene->dir, name);
    if (!noCase.empty()) return noCase;

    // Missing file: keep the name (the caller skips textures it cannot read).
    if (isAbsolute) return path;
    if (isForeign) return scene->dir + "/" + name;
    return scene->dir + "/" + path;
}

static void GetColor(const aiMaterial* mat, const char* key, unsigned type, unsigned index, double* out)
{
    aiColor3D c(0, 0, 0);
    mat->Get(key, type, index, c);
    out[0] = c.r;
    out[1] = c.g;
    out[2] = c.b;
}

static double GetFloat(const aiMaterial* mat, const char* key, unsigned type, unsigned index, double absent)
{
    ai_real v = 0;
    if (mat->Get(key, type, index, v) != AI_SUCCESS) return absent;
    return v;
}

// ---------------------------------------------------------------------------------------------
// scene

FBXREAD_API void* Scene_Create()
{
    return new FbxScene();
}

FBXREAD_API void Scene_Destroy(void* pScene)
{
    delete (FbxScene*)pScene;
}

FBXREAD_API int Scene_Load(void* pScene, const uint16_t* path, FbxImportCallback cb)
{
    FbxScene* scene = (FbxScene*)pScene;
    scene->Clear();

    std::string file = ToSlash(Utf16ToUtf8(path));
    if (file.empty()) return 0;
    scene->filePath = RealPath(file);
    size_t slash = scene->filePath.find_last_of('/');
    scene->dir = (slash == std::string::npos) ? std::string(".") : scene->filePath.substr(0, slash);

    CallbackProgress progress(cb);
    scene->importer.SetPropertyBool(AI_CONFIG_IMPORT_FBX_PRESERVE_PIVOTS, false);
    scene->importer.SetProgressHandler(&progress);
    scene->scene = scene->importer.ReadFile(scene->filePath, aiProcess_Triangulate | aiProcess_SortByPType);
    // the importer must not keep (or delete) the handler on the stack
    scene->importer.SetProgressHandler(nullptr);

    if (scene->scene == nullptr || scene->scene->mRootNode == nullptr)
    {
        scene->scene = nullptr;
        return 0;
    }

    const aiScene* s = scene->scene;
    scene->unitScale = ReadScaleFactor(s);
    for (unsigned i = 0; i < s->mNumMaterials; i++)
    {
        scene->materials.emplace_back(new FbxMaterialRef{scene, s->mMaterials[i]});
    }
    scene->nodes.emplace_back(new FbxNodeRef{scene, s->mRootNode, {}, nullptr});
    BuildNodes(scene, scene->nodes.back().get());
    return 1;
}

FBXREAD_API double Scene_GetScaleFactor(void* pScene)
{
    return ((FbxScene*)pScene)->unitScale;
}

FBXREAD_API void* Scene_GetRootNode(void* pScene)
{
    FbxScene* scene = (FbxScene*)pScene;
    return scene->nodes.empty() ? nullptr : scene->nodes.front().get();
}

// ---------------------------------------------------------------------------------------------
// node

FBXREAD_API int Node_ReadName(void* pNode, uint8_t* buf, int len)
{
    return WriteString(((FbxNodeRef*)pNode)->node->mName.C_Str(), buf, len);
}

FBXREAD_API int Node_GetChildCount(void* pNode)
{
    return (int)((FbxNodeRef*)pNode)->children.size();
}

FBXREAD_API void* Node_GetChild(void* pNode, int index)
{
    return ((FbxNodeRef*)pNode)->children[index];
}

FBXREAD_API int Node_GetAttributeType(void* pNode)
{
    FbxNodeRef* ref = (FbxNodeRef*)pNode;
    // 4 = eMesh, 1 = eNull (FbxNodeType order)
    return HasTriangles(ref->scene, ref->node) ? 4 : 1;
}

FBXREAD_API void* Node_GetAttribute(void* pNode)
{
    FbxNodeRef* ref = (FbxNodeRef*)pNode;
    if (ref->mesh) return ref->mesh.get();
    return BuildNodeMesh(ref);
}

// ---------------------------------------------------------------------------------------------
// mesh

FBXREAD_API int Mesh_GetPolygonCount(void* pMesh)
{
    return ((FbxNodeMesh*)pMesh)->polygonCount;
}

FBXREAD_API int Mesh_GetVertexTotal(void* pMesh)
{
    return 3 * ((FbxNodeMesh*)pMesh)->polygonCount;
}

FBXREAD_API int Mesh_GetNormalCount(void* pMesh)
{
    FbxNodeMesh* nm = (FbxNodeMesh*)pMesh;
    return nm->hasNormals ? 3 * nm->polygonCount : 0;
}

FBXREAD_API int Mesh_GetUvCount(void* pMesh)
{
    FbxNodeMesh* nm = (FbxNodeMesh*)pMesh;
    return nm->hasUvs ? 3 * nm->polygonCount : 0;
}

FBXREAD_API void Mesh_ReadAllVertex(void* pMesh, int* polySizes, double* pos3, double* nrm3, double* uv2)
{
    FbxNodeMesh* nm = (FbxNodeMesh*)pMesh;
    int p = 0;
    int c = 0;
    for (const aiMesh* mesh : nm->meshes)
    {
        bool hasNormals = mesh->HasNormals();
        bool hasUvs = mesh->HasTextureCoords(0);
        for (unsigned f = 0; f < mesh->mNumFaces; f++)
        {
            const aiFace& face = mesh->mFaces[f];
            if (face.mNumIndices != 3) continue;
            polySizes[p++] = 3;
            for (unsigned k = 0; k < 3; k++, c++)
            {
                unsigned idx = face.mIndices[k];
                aiVector3D v = nm->global * mesh->mVertices[idx];
                pos3[3 * c] = v.x;
                pos3[3 * c + 1] = v.y;
                pos3[3 * c + 2] = v.z;

                aiVector3D n(0, 0, 0);
                if (hasNormals)
                {
                    n = nm->normalMatrix * mesh->mNormals[idx];
                    n.Normalize();
                }
                nrm3[3 * c] = n.x;
                nrm3[3 * c + 1] = n.y;
                nrm3[3 * c + 2] = n.z;

                uv2[2 * c] = hasUvs ? mesh->mTextureCoords[0][idx].x : 0;
                uv2[2 * c + 1] = hasUvs ? mesh->mTextureCoords[0][idx].y : 0;
            }
        }
    }
}

FBXREAD_API int Mesh_ReadMaterialMapping(void* pMesh, int* buf, int max)
{
    FbxNodeMesh* nm = (FbxNodeMesh*)pMesh;
    int count = 0;
    for (size_t i = 0; i < nm->meshes.size(); i++)
    {
        const aiMesh* mesh = nm->meshes[i];
        for (unsigned f = 0; f < mesh->mNumFaces && count < max; f++)
        {
            if (mesh->mFaces[f].mNumIndices != 3) continue;
            buf[count++] = nm->meshMaterialPos[i];
        }
    }
    return count;
}

FBXREAD_API int Mesh_GetMaterialCount(void* pMesh)
{
    return (int)((FbxNodeMesh*)pMesh)->materials.size();
}

FBXREAD_API void* Mesh_GetMaterial(void* pMesh, int index)
{
    return ((FbxNodeMesh*)pMesh)->materials[index];
}

// ---------------------------------------------------------------------------------------------
// material

FBXREAD_API int Material_ReadName(void* pMaterial, uint8_t* buf, int len)
{
    aiString name;
    ((FbxMaterialRef*)pMaterial)->material->Get(AI_MATKEY_NAME, name);
    return WriteString(name.C_Str(), buf, len);
}

FBXREAD_API int Material_ReadColors(void* pMaterial, double* buf)
{
    const aiMaterial* mat = ((FbxMaterialRef*)pMaterial)->material;

    aiColor3D specular;
    bool hasSpecular = (mat->Get(AI_MATKEY_COLOR_SPECULAR, specular) == AI_SUCCESS);
    int shading = 0;
    if (mat->Get(AI_MATKEY_SHADING_MODEL, shading) == AI_SUCCESS
        && (shading == aiShadingMode_Phong || shading == aiShadingMode_Blinn))
    {
        hasSpecular = true;
    }

    GetColor(mat, AI_MATKEY_COLOR_AMBIENT, buf);
    GetColor(mat, AI_MATKEY_COLOR_DIFFUSE, buf + 3);
    if (hasSpecular)
    {
        GetColor(mat, AI_MATKEY_COLOR_SPECULAR, buf + 6);
        GetColor(mat, AI_MATKEY_COLOR_EMISSIVE, buf + 9);
        buf[12] = GetFloat(mat, AI_MATKEY_OPACITY, 1);
        buf[13] = GetFloat(mat, AI_MATKEY_SHININESS, 0);
        buf[14] = GetFloat(mat, AI_MATKEY_REFLECTIVITY, 0);
        return 15;
    }
    GetColor(mat, AI_MATKEY_COLOR_EMISSIVE, buf + 6);
    buf[9] = GetFloat(mat, AI_MATKEY_OPACITY, 1);
    return 10;
}

FBXREAD_API int Material_ReadTextureFile(void* pMaterial, uint8_t* buf, int len)
{
    FbxMaterialRef* ref = (FbxMaterialRef*)pMaterial;
    std::string file;
    aiString stored;
    if (ref->material->GetTexture(aiTextureType_DIFFUSE, 0, &stored) == AI_SUCCESS && stored.length > 0)
    {
        file = ResolveTexture(ref->scene, stored.C_Str());
    }
    return WriteString(file, buf, len);
}
