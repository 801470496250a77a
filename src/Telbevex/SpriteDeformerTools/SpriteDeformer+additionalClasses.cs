using UnityEngine;
namespace Telbevex.SpriteDeformerTools
{
}
