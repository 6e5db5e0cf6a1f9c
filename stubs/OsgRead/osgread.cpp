// Stand-in for the native OsgRead.dll (IxneVex, Ralrarix.ExtData.Osg.OsgReadApi).
// Built as libOsgRead.so, which Mono finds for DllImport("OsgRead.dll"). Reads one .osgb
// tile through Debian's OpenSceneGraph (osgDB plugins) and hands out its meshes and the
// file names of its PagedLOD children with the C entry points OsgReadApi declares.
//
// Contract (from OsgMeshNativeReader.cs and shared/gaps/008-ralrarix.md §2):
// - paths arrive as UTF-8 with '\' separators; they are mapped to '/' here;
// - Tile_Open loads only the given file (paged children are not loaded), NULL on failure;
// - subs = non-empty PagedLOD::getFileName(i) in traversal order, as stored (relative);
// - one mesh per osg::Geometry with a vertex array: positions x,y,z, normals, uvs of unit 0,
//   a triangle list (3 ints per triangle) and the texture of unit 0 (own StateSet first,
//   else the nearest parent's) as w*h*3 bytes R,G,B, first row = bottom row, no padding;
// - Mesh_ReadAllVertex copies into caller buffers; a NULL buffer is skipped.

#include <osg/Geometry>
#include <osg/Image>
#include <osg/NodeVisitor>
#include <osg/PagedLOD>
#include <osg/StateSet>
#include <osg/Texture>
#include <osg/TriangleIndexFunctor>
#include <osgDB/ReadFile>

#include <cstdint>
#include <cstring>
#include <string>
#include <vector>

#define OSGREAD_API __attribute__((visibility("default")))

namespace
{
    struct Mesh
    {
        std::vector<float>   vertices;
        std::vector<float>   normals;
        std::vector<float>   uvs;
        std::vector<int>     indices;
        std::vector<uint8_t> texture;
        int                  width  = 0;
        int                  height = 0;
        std::string          textureName;
    };

    struct Tile
    {
        std::vector<Mesh>        meshes;
        std::vector<std::string> subs;
    };

    struct TriangleCollector
    {
        std::vector<int>* indices = nullptr;

        void operator()(unsigned int i0, unsigned int i1, unsigned int i2)
        {
            indices->push_back((int)i0);
            indices->push_back((int)i1);
            indices->push_back((int)i2);
        }
    };

    // 纹理像素转为 RGB，第一行为底行
    void CopyImage(const osg::Image* img, Mesh& mesh)
    {
        const int w = img->s();
        const int h = img->t();
        if (w <= 0 || h <= 0 || img->data() == nullptr)
        {
            return;
        }

        const GLenum fmt  = img->getPixelFormat();
        const bool   rawBytes = img->getDataType() == GL_UNSIGNED_BYTE && !img->isCompressed() &&
                                (fmt == GL_RGB || fmt == GL_RGBA || fmt == GL_BGR || fmt == GL_BGRA);
        const bool   bgr  = fmt == GL_BGR || fmt == GL_BGRA;
        const bool   flip = img->getOrigin() == osg::Image::TOP_LEFT;

        mesh.width  = w;
        mesh.height = h;
        mesh.texture.resize((size_t)w * h * 3);
        uint8_t* p = mesh.texture.data();
        for (int y = 0; y < h; y++)
        {
            const int sy = flip ? h - 1 - y : y;
            for (int x = 0; x < w; x++)
            {
                if (rawBytes)
                {
                    const uint8_t* s = img->data(x, sy);
                    p[0] = bgr ? s[2] : s[0];
                    p[1] = s[1];
                    p[2] = bgr ? s[0] : s[2];
                }
                else
                {
                    const osg::Vec4 c = img->getColor(x, sy);
                    p[0] = (uint8_t)(osg::clampBetween(c.r(), 0.0f, 1.0f) * 255.0f + 0.5f);
                    p[1] = (uint8_t)(osg::clampBetween(c.g(), 0.0f, 1.0f) * 255.0f + 0.5f);
                    p[2] = (uint8_t)(osg::clampBetween(c.b(), 0.0f, 1.0f) * 255.0f + 0.5f);
                }
                p += 3;
            }
        }
    }

    const osg::Image* FindImage(const osg::StateSet* ss)
    {
        if (ss == nullptr)
        {
            return nullptr;
        }
        auto tex = dynamic_cast<const osg::Texture*>(ss->getTextureAttribute(0, osg::StateAttribute::TEXTURE));
        if (tex == nullptr || tex->getNumImages() == 0)
        {
            return nullptr;
        }
        return tex->getImage(0);
    }

    class TileVisitor : public osg::NodeVisitor
    {
    public:
        explicit TileVisitor(Tile& tile)
            : osg::NodeVisitor(osg::NodeVisitor::TRAVERSE_ALL_CHILDREN), _tile(tile)
        {
        }

        void apply(osg::Node& node) override
        {
            _states.push_back(node.getStateSet());
            traverse(node);
            _states.pop_back();
        }

        void apply(osg::PagedLOD& plod) override
        {
            for (unsigned int i = 0; i < plod.getNumFileNames(); i++)
            {
                const std::string& name = plod.getFileName(i);
                if (!name.empty())
                {
                    _tile.subs.push_back(name);
                }
            }
            osg::NodeVisitor::apply(plod);
        }

        void apply(osg::Geometry& geom) override
        {
            Mesh mesh;
            const osg::Array* va = geom.getVertexArray();
            if (auto v = dynamic_cast<const osg::Vec3Array*>(va))
            {
                for (const auto& p : *v)
                {
                    mesh.vertices.insert(mesh.vertices.end(), { p.x(), p.y(), p.z() });
                }
            }
            else if (auto v = dynamic_cast<const osg::Vec3dArray*>(va))
            {
                for (const auto& p : *v)
                {
                    mesh.vertices.insert(mesh.vertices.end(), { (float)p.x(), (float)p.y(), (float)p.z() });
                }
            }
            else
            {
                return;
            }

            if (auto n = dynamic_cast<const osg::Vec3Array*>(geom.getNormalArray()))
            {
                for (const auto& p : *n)
                {
                    mesh.normals.insert(mesh.normals.end(), { p.x(), p.y(), p.z() });
                }
            }

            const osg::Array* ta = geom.getTexCoordArray(0);
            if (auto t = dynamic_cast<const osg::Vec2Array*>(ta))
            {
                for (const auto& p : *t)
                {
                    mesh.uvs.insert(mesh.uvs.end(), { p.x(), p.y() });
                }
            }
            else if (auto t = dynamic_cast<const osg::Vec2dArray*>(ta))
            {
                for (const auto& p : *t)
                {
                    mesh.uvs.insert(mesh.uvs.end(), { (float)p.x(), (float)p.y() });
                }
            }

            osg::TriangleIndexFunctor<TriangleCollector> tif;
            tif.indices = &mesh.indices;
            geom.accept(tif);

            // 纹理：先取自身的 StateSet，再取最近的父节点
            const osg::Image* img = FindImage(geom.getStateSet());
            for (auto it = _states.rbegin(); img == nullptr && it != _states.rend(); ++it)
            {
                img = FindImage(*it);
            }
            if (img != nullptr)
            {
                CopyImage(img, mesh);
                mesh.textureName = img->getFileName();
            }

            _tile.meshes.push_back(std::move(mesh));
        }

    private:
        Tile&                                _tile;
        std::vector<const osg::StateSet*>    _states;
    };

    Tile* BuildTile(osg::Node* node)
    {
        if (node == nullptr)
        {
            return nullptr;
        }
        Tile* tile = new Tile();
        TileVisitor visitor(*tile);
        node->accept(visitor);
        return tile;
    }

    int CopyString(const std::string& s, uint8_t* buf, int len)
    {
        if (buf == nullptr || len <= 0)
        {
            return 0;
        }
        int n = (int)s.size();
        if (n > len - 1)
        {
            n = len - 1;
        }
        memcpy(buf, s.data(), n);
        buf[n] = 0;
        return n;
    }

    const Mesh* GetMesh(void* pTile, unsigned int index)
    {
        Tile* tile = static_cast<Tile*>(pTile);
        if (tile == nullptr || index >= tile->meshes.size())
        {
            return nullptr;
        }
        return &tile->meshes[index];
    }

    template <typename T>
    void CopyBuffer(const std::vector<T>& src, T* dest)
    {
        if (dest != nullptr && !src.empty())
        {
            memcpy(dest, src.data(), src.size() * sizeof(T));
        }
    }
}

extern "C"
{
    OSGREAD_API void* Tile_Open(const char* strPath)
    {
        if (strPath == nullptr)
        {
            return nullptr;
        }
        std::string path(strPath);
        for (auto& c : path)
        {
            if (c == '\\')
            {
                c = '/';
            }
        }
        osg::ref_ptr<osg::Node> node = osgDB::readRefNodeFile(path);
        return BuildTile(node.get());
    }

    OSGREAD_API void Tile_Destroy(void* pTile)
    {
        delete static_cast<Tile*>(pTile);
    }

    OSGREAD_API int Sub_GetCount(void* pTile)
    {
        Tile* tile = static_cast<Tile*>(pTile);
        return tile == nullptr ? 0 : (int)tile->subs.size();
    }

    OSGREAD_API int Sub_ReadName(void* pTile, unsigned int index, uint8_t* pResultBuffer, int bufferLen)
    {
        Tile* tile = static_cast<Tile*>(pTile);
        if (tile == nullptr || index >= tile->subs.size())
        {
            return CopyString("", pResultBuffer, bufferLen);
        }
        return CopyString(tile->subs[index], pResultBuffer, bufferLen);
    }

    OSGREAD_API int Mesh_GetCount(void* pTile)
    {
        Tile* tile = static_cast<Tile*>(pTile);
        return tile == nullptr ? 0 : (int)tile->meshes.size();
    }

    OSGREAD_API int Mesh_GetVertexCount(void* pTile, unsigned int index)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        return mesh == nullptr ? 0 : (int)(mesh->vertices.size() / 3);
    }

    OSGREAD_API int Mesh_GetNormalCount(void* pTile, unsigned int index)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        return mesh == nullptr ? 0 : (int)(mesh->normals.size() / 3);
    }

    OSGREAD_API int Mesh_GetUvCount(void* pTile, unsigned int index)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        return mesh == nullptr ? 0 : (int)(mesh->uvs.size() / 2);
    }

    OSGREAD_API int Mesh_GetIndexCount(void* pTile, unsigned int index)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        return mesh == nullptr ? 0 : (int)mesh->indices.size();
    }

    OSGREAD_API int Mesh_GetTextureSize(void* pTile, unsigned int index)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        return mesh == nullptr ? 0 : (int)mesh->texture.size();
    }

    OSGREAD_API int Mesh_GetTextureWidth(void* pTile, unsigned int index)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        return mesh == nullptr ? 0 : mesh->width;
    }

    OSGREAD_API int Mesh_GetTextureHeight(void* pTile, unsigned int index)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        return mesh == nullptr ? 0 : mesh->height;
    }

    OSGREAD_API int Mesh_ReadTextureName(void* pTile, unsigned int index, uint8_t* pResultBuffer, int bufferLen)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        return CopyString(mesh == nullptr ? std::string() : mesh->textureName, pResultBuffer, bufferLen);
    }

    OSGREAD_API void Mesh_ReadAllVertex(void* pTile, unsigned int index, float* pVertexBuffer, float* pNormalBuffer,
                            float* pUvBuffer, int* pIndiceBuffer, uint8_t* pTextureBuffer)
    {
        const Mesh* mesh = GetMesh(pTile, index);
        if (mesh == nullptr)
        {
            return;
        }
        CopyBuffer(mesh->vertices, pVertexBuffer);
        CopyBuffer(mesh->normals, pNormalBuffer);
        CopyBuffer(mesh->uvs, pUvBuffer);
        CopyBuffer(mesh->indices, pIndiceBuffer);
        CopyBuffer(mesh->texture, pTextureBuffer);
    }
}
