/*
 * Names GPU counters as members whose implicit values count from 0 in declaration order. A
 * member's position is therefore its number, and its name, as ToString gives it, is the text the
 * user sees. Adding, removing or reordering a member renumbers every member after it.
 */
namespace Pix
{
    /// <summary>
    /// The GPU counters a GPU capture's statistics columns show; a column's label is the counter's name.
    /// </summary>
    public enum ColumnName
    {
        /// <summary>
        /// This is the first member, value 0. This line holds values 0 to 6, so SQ_Vtx_Cnt is 3.
        /// </summary>
        PAPC_PA_Input_Prim, PAPC_SU_Output_Prim, SC_BB_Discard, SQ_Vtx_Cnt, RG_Vertices, SX_SC_Quads, SQ_Interp_Quads,
        SQ_ALU_Cst_Written, SQ_Tex_Cst_Written, SQ_Inst_Written, SQ_Boolean_Written, SQ_Loops_Written,
        SQ_ALU_Vtx_Inst_Issued, SQ_ALU_Pix_Inst_Issued, SQ_Tex_Vtx_Inst_Issued, SQ_Tex_Pix_Inst_Issued,
        SQ_VC_Vtx_Inst_Issued, SQ_VC_Pix_Inst_Issued, SQ_CF_Vtx_Inst_Issued, SQ_CF_Pix_Inst_Issued, SQ_Pred_Skip,
        SQ_Pixel_Swap_In, SQ_Vertex_Swap_In, SX_Alpha_Fail, SQ_ALU_Nops, PAPC_CLSM_Totally_Visible_Prim,
        PAPC_CLSM_Cull_To_Null_Prim, PAPC_CLSM_Out_Prim_Cnt_1, PAPC_CLSM_Out_Prim_Cnt_2, PAPC_CLSM_Out_Prim_Cnt_3,
        PAPC_CLSM_Out_Prim_Cnt_4, PAPC_CLSM_Out_Prim_Cnt_5_8, PAPC_CLSM_Out_Prim_Cnt_9_13, SC_Tile_Valid,
        /// <summary>
        /// SC_Tile_Per_Prim_H0 to H16 are 17 consecutive values, 34 to 50, so member Hk is
        /// SC_Tile_Per_Prim_H0 + k.
        /// </summary>
        SC_Tile_Per_Prim_H0, SC_Tile_Per_Prim_H1, SC_Tile_Per_Prim_H2, SC_Tile_Per_Prim_H3, SC_Tile_Per_Prim_H4,
        SC_Tile_Per_Prim_H5, SC_Tile_Per_Prim_H6, SC_Tile_Per_Prim_H7, SC_Tile_Per_Prim_H8, SC_Tile_Per_Prim_H9,
        SC_Tile_Per_Prim_H10, SC_Tile_Per_Prim_H11, SC_Tile_Per_Prim_H12, SC_Tile_Per_Prim_H13, SC_Tile_Per_Prim_H14,
        /// <summary>
        /// SC_QM_Mask_H0 to H16 follow straight on at 51 to 67, and SC_Hier_Mask_H0 to H16 take 68
        /// to 84, with the same H0 + k pattern.
        /// </summary>
        SC_Tile_Per_Prim_H15, SC_Tile_Per_Prim_H16, SC_QM_Mask_H0, SC_QM_Mask_H1, SC_QM_Mask_H2, SC_QM_Mask_H3,
        SC_QM_Mask_H4, SC_QM_Mask_H5, SC_QM_Mask_H6, SC_QM_Mask_H7, SC_QM_Mask_H8, SC_QM_Mask_H9, SC_QM_Mask_H10,
        SC_QM_Mask_H11, SC_QM_Mask_H12, SC_QM_Mask_H13, SC_QM_Mask_H14, SC_QM_Mask_H15, SC_QM_Mask_H16,
        SC_Hier_Mask_H0, SC_Hier_Mask_H1, SC_Hier_Mask_H2, SC_Hier_Mask_H3, SC_Hier_Mask_H4, SC_Hier_Mask_H5,
        SC_Hier_Mask_H6, SC_Hier_Mask_H7, SC_Hier_Mask_H8, SC_Hier_Mask_H9, SC_Hier_Mask_H10, SC_Hier_Mask_H11,
        SC_Hier_Mask_H12, SC_Hier_Mask_H13, SC_Hier_Mask_H14, SC_Hier_Mask_H15, SC_Hier_Mask_H16, SC_QD_With_1_Pix,
        SC_QD_With_2_Pix, SC_QD_With_3_Pix, SC_QD_With_4_Pix, Quads_Kept, Quads_ZCull, Quads_SCull, Quads_SZCull,
        Point_Quads, Bilin_Quads, Aniso_Quads, Mip_Quads, Vol_Quads, Mip_Vol_Quads, Mip_Aniso_Quads, Vol_Aniso_Quads,
        /// <summary>
        /// The Aniso ratio members run from 101 to 107 across the line break, and
        /// Mip_Vol_Aniso_Quads (108) comes after them.
        /// </summary>
        Aniso_2_1_Quads, Aniso_4_1_Quads, Aniso_6_1_Quads, Aniso_8_1_Quads, Aniso_10_1_Quads, Aniso_12_1_Quads,
        Aniso_14_1_Quads, Mip_Vol_Aniso_Quads, Pix_0_Quad, Pix_1_Quad, Pix_2_Quad, Pix_3_Quad, Pix_4_Quad,
        /// <summary>
        /// TP_Mipmap_LOD0 to LOD14 take values 114 to 128, so LOD k is TP_Mipmap_LOD0 + k.
        /// </summary>
        TP_Mipmap_LOD0, TP_Mipmap_LOD1, TP_Mipmap_LOD2, TP_Mipmap_LOD3, TP_Mipmap_LOD4, TP_Mipmap_LOD5,
        TP_Mipmap_LOD6, TP_Mipmap_LOD7, TP_Mipmap_LOD8, TP_Mipmap_LOD9, TP_Mipmap_LOD10, TP_Mipmap_LOD11,
        TP_Mipmap_LOD12, TP_Mipmap_LOD13, TP_Mipmap_LOD14, RBBM_BC_Cntx0_Busy, RBBM_BC_Cntx17_Busy,
        RBBM_SQ_Cntx0_Busy, RBBM_SQ_Cntx17_Busy, RBBM_VGT_Busy, RBBM_PA_Busy, RBBM_SC_Cntx0_Busy, RBBM_SC_Cntx17_Busy,
        RBBM_TPC_Busy, RBBM_TC_Busy, RBBM_SX_Busy, RBBM_CP_Coher_Busy, RBBM_CP_NRT_Busy, RBBM_CP_DMA_Busy,
        SQ_GPR_Stall_Vtx, SQ_GPR_Stall_Pix, SQ_Vtx_RS_Stall, SQ_Pix_RS_Stall, SQ_In_Vtx_Stall, SQ_In_Pix_Stall,
        /// <summary>
        /// The SIMD sync-stall members list the four vertex ones (149 to 152) before the four pixel
        /// ones (153 to 156).
        /// </summary>
        SQ_Sync_ALU_Stall_SIMD0_Vtx, SQ_Sync_ALU_Stall_SIMD1_Vtx, SQ_Sync_ALU_Stall_SIMD2_Vtx,
        SQ_Sync_ALU_Stall_SIMD3_Vtx, SQ_Sync_ALU_Stall_SIMD0_Pix, SQ_Sync_ALU_Stall_SIMD1_Pix,
        SQ_Sync_ALU_Stall_SIMD2_Pix, SQ_Sync_ALU_Stall_SIMD3_Pix, SQ_Sync_TEX_Stall_Vtx, SQ_Sync_VC_Stall_Vtx,
        SQ_Sync_TEX_Stall_Pix, SQ_Sync_VC_Stall_Pix, SQ_Constants_Used_SIMD0, SQ_Constants_Used_SIMD1,
        SQ_Constants_Used_SIMD2, SQ_Constants_Used_SIMD3, SQ_Constants_Sent_SP_SIMD0, SQ_Constants_Sent_SP_SIMD1,
        SQ_Constants_Sent_SP_SIMD2, SQ_Constants_Sent_SP_SIMD3, TCF_Any_Stall, TCF_Tag_Misses, TCF_Tag_Hits,
        TCF_Sub_Tag_Misses, TCF_Slice_Stall, TCF_Miss_Stall, TCF_TC0_MH_Stalled, TCF_TC1_MH_Stalled, RBBM_Count,
        RBBM_NRT_Busy, PAPC_CLPR_Cull_Prim, MH_VGT_Read_Memory, MH_BC0_CP_Write, MH_BC0_Ex_Write, MC_Total_Accesses,
        /// <summary>
        /// SQ_SX_PC_Full is the last member, with value 186, giving 187 members. The trailing comma
        /// is legal C# and adds no member.
        /// </summary>
        MI_Requests_To_MH, TCF_Mem_Req_Sent, SQ_SX_PC_Full,
    }
}
