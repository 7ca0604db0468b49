/*
 * Sub-stage types whose values are the character codes of 'D', 'N' and 'V'; RoadBook maps them to
 * SubStageType.
 */
namespace RoadbookUnifiedModel.ptBR
{
    public enum Tipos
    {
        Deslocamento = 'D',
        Neutro = 'N',
        Velocidade = 'V'
    }
}
